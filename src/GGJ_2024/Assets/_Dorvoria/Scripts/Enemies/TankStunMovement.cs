/*
 * Spins a stunned tank in place while this component is enabled, pausing its Brain on the server
 * and showing a stun effect; the enabled flag is replicated, so clients toggle the effect too.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

public class TankStunMovement : NetworkBehaviour
{
    [SerializeField] private float m_frequency = 1;
    [SerializeField] private float m_speedMultiplier = 1;
    [SerializeField, NotNull] private NavMeshAgent m_agent = default;
    [SerializeField, NotNull] private Brain m_brain = default;
    [SerializeField, NotNull] private Health m_health = default;
    [SerializeField, NotNull] private GameObject m_stunEffect = default;

    #region Unity functions

    private void OnEnable()
    {
	    m_stunEffect.SetActive(true);
	    if (!m_health.IsDead && NetworkServer.active)
	    {
		    m_brain.enabled = false;
	    }

	    // Marks all sync bits dirty so the new enabled value is sent through OnSerialize.
	    SetDirtyBit(uint.MaxValue);
    }

    private void OnDisable()
    {
	    m_stunEffect.SetActive(false);
	    if (!m_health.IsDead && NetworkServer.active)
	    {
		    m_brain.enabled = true;
	    }
	    SetDirtyBit(uint.MaxValue);
    }

    private void Update()
    {
	    var hashCode = GetHashCode();
	    // The hash code is the second noise coordinate, so each tank follows its own pattern; only
	    // the sign of the noise is used, to pick the turn direction.
	    var perlinNoise = noise.cnoise(new float2(Time.time * m_frequency, hashCode));
	    var direction = perlinNoise > 0 ? 1 : -1;

	    // Turns at the agent's angular speed times the multiplier, e.g. 120 * 1 * 0.02 s = 2.4
	    // degrees in one frame.
	    m_agent.transform.SetLocalRotationY(m_agent.transform.localEulerAngles.y +
	        direction * m_agent.angularSpeed * m_speedMultiplier * Time.deltaTime);
    }

    #endregion

    #region Network function

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
	    writer.WriteBool(enabled);
	    return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
	    // Setting enabled runs OnEnable or OnDisable here; the Brain is only touched where
	    // NetworkServer.active is true.
	    enabled = reader.ReadBool();
    }

    #endregion
}

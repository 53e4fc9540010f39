/*
 * Each frame it activates m_fast when the agent's rotation in degrees per second or the movement's
 * smoothed speed exceeds its threshold.
 */
using UnityEngine;

public class NavMeshMovementVelocityToggle : MonoBehaviour
{
	[NotNull]
	[Tooltip("Object enabled when moving fast")]
	[SerializeField]
	private GameObject m_fast;

	[NotNull]
	[SerializeField]
	private NavMeshMovement m_movement;

	[SerializeField]
	private float m_minAngularVelocity;

	[SerializeField]
	private float m_minLinearVelocity;

	private Quaternion m_previousRotation = Quaternion.identity;

	private void Update()
	{
		Quaternion rotation = m_movement.Agent.transform.rotation;
		float angle = Mathf.Abs(Quaternion.Angle(m_previousRotation, rotation));
		m_previousRotation = rotation;
		float angularVelocity = angle / Time.deltaTime;
		// Speed counts as zero while the movement is inactive, and the comparison uses squares; a
		// threshold of 2 is compared against 4.
		float sqrVelocity = (m_movement.isActiveAndEnabled ? m_movement.Velocity.sqrMagnitude : 0f);
		m_fast.SetActive(angularVelocity > m_minAngularVelocity || sqrVelocity > m_minLinearVelocity * m_minLinearVelocity);
	}
}

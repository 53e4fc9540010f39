/*
 * Shows a shield object while a reloader keeps paying ammo for it. On the server, the shield tries
 * to consume m_ammoConsumption rounds on enable and again every m_duration seconds of fixed time,
 * and stays up only while that consumption succeeds. Its on/off state is sent as one bool to
 * clients, which apply it through SetShieldActive. Disabling the component hides the shield.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Networking;

public class WeaponShield : NetworkBehaviour
{
    [NotNull]
    [SerializeField] private WeaponReloader m_reloader;
    [NotNull]
    [SerializeField] private GameObject m_shield;
    [SerializeField][Tooltip("Duration of the shield tick")]
    private float m_duration = 1f;
    [SerializeField][Tooltip("Ammo consumption per tick")]
    private int m_ammoConsumption = 1;

    private bool m_isActive;
    private float m_elapsed;

    private void OnEnable()
    {
        if(NetworkServer.active)
            ReactivateShield();
    }

    private void OnDisable()
    {
        SetShieldActive(false);
    }

    private void FixedUpdate()
    {
        m_elapsed += Time.fixedDeltaTime;
        // Time accumulates on every peer, but only the server acts on it; the check is strictly
        // greater, so a tick lasts just over m_duration.
        if(NetworkServer.active && m_elapsed > m_duration)
            ReactivateShield();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(m_isActive);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        SetShieldActive(reader.ReadBool());
    }

    private void ReactivateShield()
    {
        // Because of the short-circuit, no ammo is consumed while the component is disabled.
        SetShieldActive(enabled && m_reloader.ConsumeAmmo(m_ammoConsumption));
        m_elapsed = 0;
    }

    private void SetShieldActive(bool shieldActive)
    {
        // Only real transitions toggle the object and mark the state dirty for sync.
        if(m_isActive != shieldActive)
        {
            m_isActive = shieldActive;
            m_shield.SetActive(m_isActive);
            SetDirtyBit(uint.MaxValue);
        }
    }
}

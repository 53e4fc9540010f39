/*
 * The server decides once, from the projectile's burst index, whether the tracer objects are
 * active, and sends that flag to clients only in the initial serialization. Disabling always
 * deactivates them, so a pooled instance starts off.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary> Visual effects activation on every N-th fired projectile (server -> client sync). </summary>
public class ProjectileTracerActivation : NetworkBehaviour
{
    [NotNull, SerializeField] private Projectile m_projectile;
    [SerializeField, Tooltip("Tracer is every N-th projectile")] private int m_tracerPeriod = 1;
    [NotNull, SerializeField] private Object[] m_tracerObjects = EmptyArray<Object>.Value;

    private bool m_enabled;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_projectile);
    }

    private void OnDisable()
    {
        SetEnabled(false);
    }

    public override void OnStartServer()
    {
        // BurstIndex must already be set by Init before spawning. With a period of 3, bursts 0, 3
        // and 6 get tracers; a period of 1 or less gives every projectile one.
        m_enabled = m_tracerPeriod <= 1 || m_projectile.BurstIndex % m_tracerPeriod == 0;
        SetEnabled(m_enabled);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            writer.WriteBool(m_enabled);
            return true;
        }
        // No later updates are sent; the choice stays fixed for the spawn.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            bool enabled = reader.ReadBool();
            SetEnabled(enabled);
        }
    }

    private void SetEnabled(bool enabled)
    {
        Extensions.SetActive(m_tracerObjects, enabled);
    }
}

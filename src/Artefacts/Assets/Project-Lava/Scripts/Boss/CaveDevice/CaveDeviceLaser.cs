/*
 * Tracks a set of cave cranes as one networked device tied to a lava source. Every frame it marks
 * cranes with zero hull as Destroyed, and once none is Normal it activates the destroyed timeline
 * and shuts off the lava source. On server or client start it jumps straight to the end. When the
 * island enters its eruption state, destroyed cranes become Removed, and crane states sync as
 * two-bit fields in one packed 64-bit value.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Networking;

public class CaveDeviceLaser : NetworkBehaviour
{
    [SerializeField]
    private CaveCrane[] m_cranes = EmptyArray<CaveCrane>.Value;
    [SerializeField]
    private PlayableDirector m_destroyedDirector;
    [SerializeField]
    private LavaSource m_lavaSource;

    private System.Action<Island> m_onStateChanged;

    public ArrayReader<CaveCrane> Cranes => m_cranes;
    public LavaSource LavaSource => m_lavaSource;
    [Display]
    public bool IsDestroyed
    {
        get
        {
            // With no cranes the loop is skipped and the device counts as destroyed.
            foreach (var crane in m_cranes)
            {
                if (crane.DeviceState == CaveCrane.State.Normal)
                {
                    return false;
                }
            }

            return true;
        }
    }

    private void Awake()
    {
        m_onStateChanged = OnStateChanged;
    }

    private void OnEnable()
    {
        Island.StateInitOrChanged += m_onStateChanged;
    }

    private void OnDisable()
    {
        Island.StateInitOrChanged -= m_onStateChanged;
    }

    public override void OnStartServer()
    {
        UpdateDestroyed(true);
    }

    public override void OnStartClient()
    {
        UpdateDestroyed(true);
    }

    private void Update()
    {
        UpdateDestroyed(false);
    }

    /// <summary>
    /// The director's active flag works as the done marker: while it is active,
    /// UpdateCranesDestroyed is skipped and the lava source is not shut off again.
    /// </summary>
    private void UpdateDestroyed(bool instant)
    {
        // Check cranes
        if (!m_destroyedDirector.isActiveAndEnabled && UpdateCranesDestroyed())
        {
            m_destroyedDirector.gameObject.SetActive(true);

            if (instant)
            {
                // An instant start seeks to the end, so an already destroyed device shows its
                // final state without playing the timeline.
                m_destroyedDirector.time = m_destroyedDirector.duration;

                // Disable the lava source so that the water in the generated tiles from loading chunks at this position does not disappear
                if (m_lavaSource != null)
                {
                    m_lavaSource.SetSourceActive(false);
                }
            }
            else
            {
                if (m_lavaSource != null)
                {
                    m_lavaSource.Deactivate();
                }
            }
        }
    }

    private bool UpdateCranesDestroyed()
    {
        var destroyed = true;
        foreach (var crane in m_cranes)
        {
            if (crane.DeviceState == CaveCrane.State.Normal && crane.Runtime.Hull == 0f)
            {
                crane.SetDestroyed();
                // Any crane change marks every dirty bit, so the packed crane states are sent
                // again.
                SetDirtyBit(uint.MaxValue);
            }

            if (crane.DeviceState == CaveCrane.State.Normal)
            {
                destroyed = false;
            }
        }

        return destroyed;
    }

    private void OnStateChanged(Island island)
    {
        foreach (var crane in m_cranes)
        {
            if (crane.DeviceState == CaveCrane.State.Destroyed && island.State == island.EruptionState)
            {
                crane.DeviceState = CaveCrane.State.Removed;
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        var buffer = new SmallBitFieldBuffer();
        for (int i = 0; i < m_cranes.Length; i++)
        {
            // Two bits per crane hold the values 0 to 2, so 64 bits fit at most 32 cranes, and
            // both ends must list the cranes in the same order.
            buffer.Write((int)m_cranes[i].DeviceState, 2);
        }

        writer.WritePackedUInt64(buffer.BitField.Bits);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var buffer = new SmallBitFieldBuffer(reader.ReadPackedUInt64());
        for (int i = 0; i < m_cranes.Length; i++)
        {
            m_cranes[i].DeviceState = (CaveCrane.State)buffer.Read(2);
        }
    }
}

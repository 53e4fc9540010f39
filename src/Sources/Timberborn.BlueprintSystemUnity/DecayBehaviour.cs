/*
 * Tracks how far a networked object has decayed, from 0 toward 1 over m_decayDuration seconds,
 * without updating it every frame. It stores a progress value plus the time it was set, and
 * DecayProgress extrapolates from both. The setter, network sync and save/load all go through the
 * same pair of fields, so whichever sets the value last becomes the new baseline.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DecayBehaviour : NetworkBehaviour, IPersistentBehaviour<DataDecay>
{
    [SerializeField]
    [Tooltip("Decay duration in seconds")]
    private float m_decayDuration = 300f;

    private float m_decayProgress;

    private double m_decayLastUpdate;

    public float DecayDuration
    {
        get
        {
            return m_decayDuration;
        }
        set
        {
            m_decayDuration = value;
        }
    }

    [DisplayPlay(25)]
    public float DecayProgress
    {
        get
        {
            // Stored progress plus elapsed time over duration: stored 0.2, duration 300, 60 s
            // later gives 0.2 + 0.2 = 0.4. Nothing here clamps the result.
            return m_decayProgress + (float)(Time.timeAsDouble - m_decayLastUpdate) / m_decayDuration;
        }
        set
        {
            SetDecayProgress(value);
        }
    }

    public float LifeProgress => 1f - DecayProgress;

    public float SendInterval
    {
        get
        {
            return m_sendInterval;
        }
        set
        {
            m_sendInterval = value;
        }
    }

    /// <summary>
    /// Sets the inherited network channel and send interval.
    /// </summary>
    public DecayBehaviour()
    {
        m_channel = 1;
        m_sendInterval = 2f;
    }

    private void OnEnable()
    {
        m_decayLastUpdate = Time.timeAsDouble;
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Sends the current extrapolated value, not the stored baseline.
        writer.WriteUNorm16(DecayProgress);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_decayProgress = reader.ReadUNorm16();
        // Restarts the local clock at receipt, so the receiver extrapolates from the received
        // value.
        m_decayLastUpdate = Time.timeAsDouble;
    }

    private void SetDecayProgress(float decayProgress)
    {
        m_decayProgress = decayProgress;
        m_decayLastUpdate = Time.timeAsDouble;
        // Marks every dirty bit so the new baseline is sent on the next sync.
        SetDirtyBit(uint.MaxValue);
    }

    void IPersistentBehaviourBase<DataDecay>.Save(DataDecay data)
    {
        // Saves the extrapolated value; Load turns it back into a fresh baseline.
        data.DecayProgress = DecayProgress;
    }

    void IPersistentBehaviour<DataDecay>.Load(DataDecay data)
    {
        SetDecayProgress(data.DecayProgress);
    }
}

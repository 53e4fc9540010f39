/*
 * Stuns the object when a single StunEvent reaches the resist threshold and the last stun's end
 * plus the resist window has passed. Stun records the end time, fires m_onStun with the duration,
 * and schedules m_onStunEnd through OnUpdate with a reference to m_version, which OnDisable
 * increments. Saving happens only while stunned and stores the remaining seconds. Loading restarts
 * a stun with that time.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Component enables object that has a health component to be stunned constantly by receiving too much damage with Stun type.
/// </summary>
public class StunEffect : EventHandlerBehaviour<StunEvent>, IPersistentBehaviour<DataStun>, IPersistentSaveCondition
{
    [SerializeField]
    [Tooltip("The length of the stun")]
    private float m_duration = 5;
    [SerializeField]
    [Tooltip("Amount of stun damage object can take before getting stunned")]
    private float m_resist = 10;
    [SerializeField]
    [Tooltip("The variation of stun duration")]
    private float m_durationVariation = 0.5f;
    [SerializeField]
    [Tooltip("Extra stun duration per point of stun damage over resist")]
    private float m_durationPerDamage = 1f;
    [SerializeField]
    [Tooltip("Duration of stun resist after getting from stunned")]
    private float m_resistDuration = 5;

    [SerializeField]
    private UnityEvent<float> m_onStun = null;
    [SerializeField]
    private UnityEvent m_onStunEnd = null;

    /// <summary>
    /// MinValue keeps the resist-window check passing before the first stun.
    /// </summary>
    private double m_stunEnd = double.MinValue;

    private long m_version;

    /// <inheritdoc />
    protected void OnDisable()
    {
        base.OnDisable();
        m_version++;
    }

    /// <inheritdoc />
    protected override void OnEvent(StunEvent args)
    {
        // With resist 10, damage 13, 1 second per point and variation 0.5, diff is 3 and the
        // duration is 7.5 to 8.5 seconds.
        if (args.StunDamage >= m_resist && Time.timeAsDouble > m_stunEnd + m_resistDuration)
        {
            var diff = args.StunDamage - m_resist;
            var extra = Random.Range(-m_durationVariation, m_durationVariation) + (diff * m_durationPerDamage);

            Stun(m_duration + extra);
        }
    }

    private void Stun(float duration)
    {
        m_stunEnd = Time.timeAsDouble + duration;
        m_onStun.Invoke(duration);
        this.OnUpdate(duration, static s => s.m_onStunEnd.Invoke(), static s => ref s.m_version);
    }

    bool IPersistentSaveCondition.ShouldSave() => m_stunEnd > Time.timeAsDouble;

    void IPersistentBehaviourBase<DataStun>.Save(DataStun data)
    {
        data.StunDuration = (float)(m_stunEnd - Time.timeAsDouble);
    }

    void IPersistentBehaviour<DataStun>.Load(DataStun data)
    {
        // Loading goes through Stun, so m_onStun fires again and the resist window counts from the
        // restored end.
        Stun(data.StunDuration);
    }
}

/*
 * Invokes a UnityEvent when a health change counts as a hit. The loss as a fraction of max HP must
 * lie in (m_minDamage, m_maxDamage] and the current level in [m_minThreshold, m_maxThreshold].
 * m_flags must also include Killed or Damaged, depending on whether health is now 0.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class HitEffect : EventHandlerBehaviour<HealthChangedEvent>
{
    [Flags]
    public enum Flags
    {
        None = 0,
        Damaged = 1 << 0,
        Killed = 1 << 1,
    }

    [SerializeField, NotNull]
    private Health m_health;
    [SerializeField, Range(0, 1), Tooltip("Minimum damage dealt to trigger the event (fraction of max health)")]
    private float m_minDamage = 0;
    [SerializeField, Range(0, 1), Tooltip("Maximum damage dealt to trigger the event (fraction of max health)")]
    private float m_maxDamage = 1;
    [SerializeField, Range(0, 1), Tooltip("Minimum health level to trigger the event")]
    private float m_minThreshold;
    [SerializeField, Range(0, 1), Tooltip("Maximum health level to trigger the event")]
    private float m_maxThreshold = 1;
    [SerializeField]
    private Flags m_flags = Flags.Damaged | Flags.Killed;
    [SerializeField]
    private UnityEvent m_onHit;
    
    protected override void OnEvent(HealthChangedEvent args)
    {
        // ChangeHP is already in HP, so dividing by MaxHP gives the level lost, e.g. going from
        // 0.5 to 0.3 gives 0.2. Healing is negative and fails the > m_minDamage test whenever that
        // minimum is 0 or more.
        var hpChangePercent = Mathf.Clamp(-args.ChangeHP / m_health.MaxHP, -1, 1);
        if (hpChangePercent > m_minDamage && hpChangePercent <= m_maxDamage && m_health.Level >= m_minThreshold && m_health.Level <= m_maxThreshold)
        {
            var expectedFlag = m_health.IsDead ? Flags.Killed : Flags.Damaged;
            if ((m_flags & expectedFlag) != 0)
                m_onHit.Invoke();
        }
    }
}

/*
 * Runs Child until an event reports health falling from at or above HealthLevelThreshold to below
 * it, then switches to HealthDropped. Damage and health events reach private handlers through
 * cached subscribers. These are created once, subscribed on each start and unsubscribed on stop.
 * The handlers set a flag, and TickInterval reads that flag. After the HealthDropped branch
 * finishes, Child resumes.
 */
using UnityEngine;

[NodeDescription("HealthThreshold", "Detects when health drops below threshold")]
public class HealthThresholdNode : AiNode
{
    [SerializeReference] public AiNode Child;
    [SerializeReference] public AiNode HealthDropped;
    [Parameter, Range(0f, 1f)] public float HealthLevelThreshold;
    [Parameter] public Health Health;
    /// <summary>
    /// Holds the source of the most recent damage event, overwritten on every hit.
    /// </summary>
    public AiVariable<GameObject> DamageSource;

    private EventCachedSubscriber<DamageEvent> m_damaged;
    private EventCachedSubscriber<HealthChangedEvent> m_healthChanged;

    public static readonly object HealthDroppedEvent = new object();

    private bool m_thresholdCrossed;

    /// <summary>
    /// Uses a zero interval while a crossing is pending, and the base interval otherwise.
    /// </summary>
    public override float TickInterval => m_thresholdCrossed ? 0f : base.TickInterval;

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // The result from Child ends this node; a finish from HealthDropped restarts Child
        // instead.
        if(Child == childNode)
        {
            return childResult;
        }
        return Child;
    }

    public override AiResult OnStart()
    {
        m_thresholdCrossed = false;

        // Handlers are built only on the first start, so later restarts reuse the same cached
        // subscribers.
        if (m_damaged.Handler == null)
        {
            m_damaged.Init(OnDamage);
        }

        if (m_healthChanged.Handler == null)
        {
            m_healthChanged.Init(OnHealthChanged);
        }

        BrainExtensions.Subscribe(ref m_damaged, this);
        BrainExtensions.Subscribe(ref m_healthChanged, this);

        return Child;
    }

    public override void OnStop()
    {
        m_damaged.Unsubscribe();
        m_healthChanged.Unsubscribe();
    }

    public override AiResult Tick()
    {
        // Clearing the flag here means one crossing produces a single switch to HealthDropped.
        m_thresholdCrossed = false;

        return HealthDropped;
    }

    private void OnDamage(DamageEvent eventArgs)
    {
        DamageSource.Value = eventArgs.Source;
    }

    private void OnHealthChanged(HealthChangedEvent eventArgs)
    {
        // Only watch for health level dropping below
        if (eventArgs.OriginalHealthLevel >= HealthLevelThreshold && eventArgs.NewHealthLevel < HealthLevelThreshold)
        {
            m_thresholdCrossed = true;
        }
    }
}

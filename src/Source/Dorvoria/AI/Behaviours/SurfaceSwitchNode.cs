/*
 * Holds the AI in a waiting state while the spider surface is changing, then hands control to the
 * surfaced or underground behaviour. While the change runs, it keeps the current target aside. If
 * nothing is kept, it takes an enemy that damages the spider. Once surfacing stops, Tick restores
 * that target into CurrentTarget. Subscriptions made in OnStart are released in OnStop, and the
 * surface-change event re-arms the waiting state.
 */
using UnityEngine;
using UnityEngine.Scripting;

[NodeDescription("SurfaceSwitch", "Decide in which state the brain should be. Being undergroud, on the surface or between.")]
public class SurfaceSwitchNode : AiNode
{
    [SerializeReference]
    public AiNode UndergroundBehaviour;

    [SerializeReference]
    public AiNode SurfacedBehaviour;
    
    [Parameter]
    public SpiderSurface Surface;
    [Parameter]
    public Team MyTeam;

    [Tooltip("Stores current target and sets it when the surface switch finishes")]
    public AiVariable<Target> CurrentTarget;

    /// <summary>
    /// True while a surface change is being waited on. It drops the tick interval to zero so
    /// completion is noticed promptly.
    /// </summary>
    private bool m_changeIsOngoing;

    /// <summary>
    /// The target held back during the change, written into CurrentTarget when the change ends.
    /// </summary>
    private Target m_savedTarget;

    private EventCachedSubscriber<SpiderSurfaceStateChangeEvent> m_surfacedEvent;
    private EventCachedSubscriber<DamageEvent> m_damaged;

    public override float TickInterval
    {
        get
        {
            if (!m_changeIsOngoing)
            {
                return base.TickInterval;
            }

            return 0;
        }
    }

    public override AiResult OnStart()
    {
        // The handlers are created only once, so restarting the node reuses the same subscribers.
        if (m_surfacedEvent.Handler == null) m_surfacedEvent.Init(OnSurfacedEvent);
        if (m_damaged.Handler == null)
            m_damaged.Init(args => OnDamageReceived(args));


        m_changeIsOngoing = true;
        m_savedTarget = CurrentTarget.Value;

        BrainExtensions.Subscribe(ref m_surfacedEvent, this);
        BrainExtensions.Subscribe(ref m_damaged, this);
        // The node always starts in the waiting state, even if no change is under way. The first
        // Tick then resolves it at once.
        return AiResult.Progress;
    }

    public override void OnStop()
    {
        m_surfacedEvent.Unsubscribe();
        m_damaged.Unsubscribe();
    }

    public override AiResult Tick()
    {
        if (!Surface.SurfacingInProgress)
        {
            m_changeIsOngoing = false;
            // Restores the target, which may have been replaced by an attacker during the change.
            CurrentTarget.Value = m_savedTarget;

            if (Surface.OnSurface)
            {
                return SurfacedBehaviour;
            }
            else
            {
                return UndergroundBehaviour;
            }
        }

        return AiResult.Progress;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // Returns the finished child node itself rather than its bool result.
        return childNode;
    }

    private void OnDamageReceived(DamageEvent args)
    {
        // An attacker is kept only while surfacing and only when no target was saved, so the first
        // enemy hit wins.
        if (Surface.SurfacingInProgress && m_savedTarget == null)
        {
            if (args.TryGetTarget(out var target) && target.IsEnemy(MyTeam.TeamId))
            {
                m_savedTarget = target;
            }
        }
    }
    
    private void OnSurfacedEvent(SpiderSurfaceStateChangeEvent surfaceEvent)
    {
        // A new surface change re-enters the waiting state and captures whichever target is
        // current at that moment.
        if (Surface.SurfacingInProgress)
        {
            m_changeIsOngoing = true;
            m_savedTarget = CurrentTarget.Value;
        }
    }
}

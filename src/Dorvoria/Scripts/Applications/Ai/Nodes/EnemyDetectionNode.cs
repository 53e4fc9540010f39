using System.Collections.Generic;
using System.Linq;
using Rock;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Detects enemies periodically and chooses action based on result
/// </summary>
[NodeDescription("Enemy detection", "Detects enemies periodically and chooses action based on result")]
public class EnemyDetectionNode : AiNode, IAiNodeDebug
{
    /// <summary>
    /// Interval of enemy detection in seconds
    /// </summary>
    [Parameter, Tooltip("Interval of enemy detection in seconds")]
    public float RefreshInterval = 0.1f;

    /// <summary>
    /// Distance on which is enemy detected ignoring obstacles and view angle
    /// </summary>
    [Parameter, Tooltip("Distance on which is enemy detected ignoring obstacles and view angle")]
    public float FeelDistance = 10f;

    /// <summary>
    /// View distance in meters
    /// </summary>
    [Parameter, Tooltip("View distance in meters")]
    public float ViewDistance = 30f;

    /// <summary>
    /// View angle in degrees
    /// </summary>
    [Parameter, Tooltip("View angle in degrees")]
    public float ViewAngle = 100f;

    /// <summary>
    /// View distance in meters when searching for enemy
    /// </summary>
    [Parameter, Tooltip("View distance in meters when searching for enemy")]
    public float AlertedViewDistance = 50f;

    /// <summary>
    /// View angle in degrees when searching for enemy
    /// </summary>
    [Parameter, Tooltip("View angle in degrees when searching for enemy")]
    public float AlertedViewAngle = 120;

    /// <summary>
    /// How long agent knows enemy location, when there's no line of sight
    /// </summary>
    [Parameter, Tooltip("How long agent knows enemy location, when there's no line of sight")]
    public float EnemyLockTime = 10f;

    /// <summary>
    /// Size of the sphere which is used for line-of-sight sphere casts
    /// </summary>
    [Parameter, Tooltip("Size of the sphere which is used for line-of-sight sphere casts")]
    public float SightCastRadius = 0.5f;

    /// <summary>
    /// How far will agent spread information about located enemy
    /// </summary>
    [Parameter, Tooltip("How far will agent spread information about located enemy")]
    public float AlertRadius = 30f;

    /// <summary>
    /// Length of aggro. Set to zero to disable aggro.
    /// </summary>
    [Parameter, Tooltip("Length of aggro. Set to zero to disable aggro.")]
    public float DeaggroTime = 30f;

    /// <summary>
    /// How long to keep current target during aggro before changing to another one
    /// </summary>
    [Parameter, Tooltip("How long to keep current target during aggro before changing to another one")]
    public float AggroSwitchTime = 5f;

    /// <summary>
    /// Activated when there's no enemy
    /// </summary>
    [SerializeReference, Tooltip("Activated when there's no enemy")] 
    public AiNode NoEnemy;

    /// <summary>
    /// Activated when enemy is detected
    /// </summary>
    [SerializeReference, Tooltip("Activated when enemy is detected")]
    public AiNode HasEnemy;

    /// <summary>
    /// Activated when enemy is lost and EnemyLockTime expires
    /// </summary>
    [SerializeReference, Tooltip("Activated when enemy is lost and EnemyLockTime expires")]
    public AiNode LostEnemy;

    /// <summary>
    /// Stores current target
    /// </summary>
    [Tooltip("Stores current target")]
    public AiVariable<Target> CurrentTarget;

    /// <summary>
    /// Target provided by the detection
    /// </summary>
    [DisplayPlay]
    public Target Target
    {
        get => CurrentTarget.Value;
        set => CurrentTarget.Value = value;
    }

    /// <summary>
    /// Stores time when enemy was last seen
    /// </summary>
    [Tooltip("Stores time when enemy was last seen")]
    public AiVariable<GameTime> LastSeenTime;

    public float LastSeen
    {
        get => LastSeenTime.Value.Value;

        set => LastSeenTime.Value = new GameTime { Value = value };
    }

    /// <summary>
    /// Stores positon where enemy was last seen
    /// </summary>
    [Tooltip("Stores positon where enemy was last seen")]
    public AiVariable<Vector3> LastEnemyPosition;

    public Vector3 LastSeenPosition
    {
        get => LastEnemyPosition.Value;

        set => LastEnemyPosition.Value = value;
    }

    /// <summary>
    /// Time since the last time enemy was seen (by this agent).
    /// </summary>
    [DisplayPlay]
    public float EnemyNotSeen => Time.time - LastSeen;

    /// <summary>
    /// Stores time when an enemy last aggroed us
    /// </summary>
    [Tooltip("Stores time when an enemy last aggroed us")]
    public AiVariable<GameTime> LastEnemyAggro;

    /// <summary>
    /// Stores the enemy who last aggroed us
    /// </summary>
    [Tooltip("Stores the enemy who last aggroed us")] 
    public AiVariable<Target> AggroEnemy;

    [Parameter]
    public NavMeshAgent Agent;

    [Parameter]
    public Transform LookTransform;

    [Parameter]
    public InteriorBehaviour InteriorBehaviour;

    [Parameter]
    public Team Team;

    [Parameter]
    public CogTargetDetector Detector;

    /// <summary>
    /// Current view distance (alerted distance if has been detected)
    /// </summary>
    public float CurrentViewDistance
    {
        get
        {
            return LastSeen >= 0 ? AlertedViewDistance : ViewDistance;
        }
    }

    /// <summary>
    /// Current view angle (alerted angle if has been detected)
    /// </summary>
    public float CurrentViewAngle
    {
        get
        {
            return LastSeen >= 0 ? AlertedViewAngle : ViewAngle;
        }
    }
    
    public override float TickInterval => RefreshInterval;


    private RemapTable.Handle m_alertListener;


    private const float AgesAgo = -1e13f;

    private AiEvent<AiStateEvent> m_stateEvent;
    
    // event subsribers
    private EventCachedSubscriber<DamageEvent> m_damaged;

    /// <inheritdoc />
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // finish when NoEnemy node succeeds & is executed the first time after OnStart()
        if (childNode == NoEnemy)
            return null;

        // loop detection
        return Tick();
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return AiResult.None;
    }

    /// <inheritdoc />
    public override AiResult OnStart()
    {
        // initialize event members
        if (m_damaged.Handler == null)
        {
            m_damaged.Init(args => OnDamageReceived(args));
            m_stateEvent.Init(this);
        }

        // reserve alert event
        m_alertListener = EnemyAlerts.AddListener(Agent.transform.position, Team);

        // register events
        m_damaged.Subscribe(this);
        m_stateEvent.Init(this);

        // on start we don't have enemy
        if (LastSeen < -5e12f)
            LastSeen = AgesAgo;

        // start detector
        UpdateDetector(Target);

        // if target exists, set enemy as seen here (since OnStop() disables the detector)
        if (Target != null)
            LastSeen = Time.time;

        Detector.enabled = true;

        // switch to first node
        return Tick();
    }

    /// <inheritdoc />
    public override void OnStop()
    {
        Detector.enabled = false;
        m_damaged.Unsubscribe();
        EnemyAlerts.RemoveListener(m_alertListener);
        m_alertListener = default;
        Target = null;
        LastSeen = AgesAgo;
    }

    // variables used during detection
    private static List<Agent> m_tmpHits = new List<Agent>();

    /// <inheritdoc />
    public override AiResult Tick()
    {
        // disable enemy detection inside base, workshop etc.
        var interiorBehaviour = InteriorBehaviour;
        if (interiorBehaviour != null && interiorBehaviour.IsInside)
        {
            return NoEnemy;
        }

        // remember & reset actual target
        var oldTarget = Target;
        if (oldTarget != null && !oldTarget.IsActive)
            oldTarget = Target = null;

        // update current view angle
        UpdateDetector(oldTarget);

        EnemyAlerts.TargetInfo aggroInfo;
        Target alert;
        EnemyAlerts.Update(m_alertListener, Agent.transform.position, Team, out aggroInfo, out alert);

        // update aggro
        Target aggroTarget;
        if (UpdateAggro(aggroInfo.Aggressive ? alert : null, out aggroTarget) ||
            UpdateVisibleTarget(oldTarget, alert, out aggroTarget))
        {
            Target = aggroTarget;
            LastSeen = Time.time;
            LastSeenPosition = aggroTarget.transform.position;
            return HasEnemy;
        }

        // no actual target when considering aggro
        if (oldTarget != null && Time.time < LastSeen + EnemyLockTime)
        {
            return HasEnemy;
        }

        // lost enemy
        if (oldTarget != null && ActiveChild == HasEnemy)
        {
            Target = null;
            m_stateEvent.Raise(AiStateEnum.EnemyLost, oldTarget.netIdentity);
            return LostEnemy;
        }
        if (ActiveChild == LostEnemy)
            return null; // finish this node
        
        if (LastSeen != AgesAgo)
        {
            LastSeen = AgesAgo;
            m_stateEvent.Raise(AiStateEnum.NoEnemy, null);
        }
            
        return NoEnemy;
    }

    /// <summary>
    /// Updates cog detector casting using the new view angle
    /// </summary>
    /// <param name="currentTarget">Current enemy target</param>
    private void UpdateDetector(Target currentTarget)
    {
        Detector.SetParameters(TeamRelations.GetEnemies(Team.TeamId), CurrentViewDistance, CurrentViewAngle, FeelDistance, SightCastRadius,
            currentTarget != null ? currentTarget.GetInstanceID() : 0);
    }

    /// <summary>
    /// Event handler for enemy detection
    /// </summary>
    private void OnDamageReceived(DamageEvent args)
    {
        if (!args.TryGetTarget(out var target))
            return;

        EnemyAlerts.ReceiveAlert(m_alertListener, target, true);
    }

    /// <summary>
    /// Updates aggression
    /// </summary>
    /// <param name="newAggessiveTarget"></param>
    /// <param name="aggroEnemy"></param>
    private bool UpdateAggro(Target newAggessiveTarget, out Target aggroEnemy)
    {
        // ignore feature if disabled
        if (DeaggroTime <= 0f)
        {
            aggroEnemy = null;
            return false;
        }

        // current enemy is our attacker
        float now = Time.time;
        var prevAggroEnemy = AggroEnemy.Value;
        if (newAggessiveTarget != null && newAggessiveTarget == prevAggroEnemy)
        {
            LastEnemyAggro.Value = new GameTime { Value = now };
            aggroEnemy = prevAggroEnemy;
            return true;
        }

        // there's an enemy aggro & its different from current
        // switch once enough time since the last attack has elapsed
        float aggroTimer = now - LastEnemyAggro.Value.Value;
        if (newAggessiveTarget != null && aggroTimer > AggroSwitchTime)
        {
            aggroEnemy = newAggessiveTarget;
            AggroEnemy.Value = newAggessiveTarget;
            LastEnemyAggro.Value = new GameTime { Value = now };
            // manually raise alert event
            m_stateEvent.Raise(AiStateEnum.AlertReceived, newAggessiveTarget.netIdentity);
            return true;
        }

        // are we aggroed?
        if (aggroTimer < DeaggroTime && prevAggroEnemy != null)
        {
            aggroEnemy = prevAggroEnemy;
            return true;
        }

        aggroEnemy = null;
        AggroEnemy.Value = null;
        return false;
    }

    private bool UpdateVisibleTarget(Target currentTarget, Target alertTarget, out Target target)
    {
        AiStateEnum alertState = AiStateEnum.Spawned;
        bool foundEnemy = false;

        Vector3 agentPosition = Agent.transform.position;
        target = currentTarget;

        // check alert first - it has lower prio if we reacted to attack
        // (can fire faster from higher ground etc.)
        if (alertTarget != null)
        {
            if (target == alertTarget || TargetEvaluator.IsBetterTarget(agentPosition, target, false, alertTarget, false))
            {
                target = alertTarget;
                alertState = AiStateEnum.AlertReceived;
                foundEnemy = true;
            }
        }

        // raycast from detector
        if (Detector.Handle.TryGetVisibleTarget(out Target detectedTarget, out var hit))
        {
            if (target == detectedTarget || TargetEvaluator.IsBetterTarget(agentPosition, target, false, detectedTarget, false))
            {
                // report to all the others
                EnemyAlerts.AddAlert(agentPosition, AlertRadius, detectedTarget);

                target = detectedTarget;
                alertState = AiStateEnum.EnemySpotted;
                foundEnemy = true;
            }
        }

        // raise event here since we know which target has the AI
        // (processing can be done only in Cog thread)
        if (target != currentTarget)
            m_stateEvent.Raise(alertState, target.netIdentity);

        return foundEnemy;
    }

    public void DebugDraw(in AiBrainDebugData data)
    {
        var aggroInfo = new Aggro
        {
            DeaggroTime = DeaggroTime,
            SwitchTime = AggroSwitchTime,
            LastAggroEnemy = AggroEnemy.Value,
            LastAggroTime = LastEnemyAggro.Value.Value
        };

        var target = Target;
        data.Output.Append(Name).Append(": ").Append(target != null ? target.gameObject.name : "-no target-");
        if (aggroInfo.CurrentEnemy != null)
            data.Output.AppendFormat(" (Aggro {0:0.0}s)", aggroInfo.AggroTime);
        data.Output.AppendLine();

        if (target != null)
        {
            var brain = data;
            brain.DrawLine(data.WorldPosition, target.transform.position, Color.yellow);
        }
    }


    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            var agentTr = Agent;
            var tr = agentTr.transform;

            // enemy sight distance
            GizmoExtension.DrawSemiCircle(tr.position + Vector3.up * 0.05f, tr.forward * CurrentViewDistance, Vector3.up, -CurrentViewAngle/2f, +CurrentViewAngle/2f, 25);

            if (Target != null)
            {
                // enemy attack radius
                Gizmos.color = Color.Lerp(Color.red, Color.green, EnemyNotSeen / EnemyLockTime);
                GizmoExtension.DrawCircle(tr.position + Vector3.up * 0.1f, Vector3.up, 0.5f);
                // alert radius
                if (EnemyNotSeen < 2f)
                    GizmoExtension.DrawCircle(tr.position, Vector3.up, AlertRadius);
            }
        }
    }
}

/*
 * Runs an AI agent's attack each tick: it takes the tool user's active weapon, measures from a
 * point near the top of the agent to the current target, and chooses between firing in place,
 * walking closer, searching for a spot with line of sight, or fleeing. Movement is handed to the
 * Move or Flee child node, run as a child thread under the current node; its success or failure
 * reaches OnEvent, is kept in m_moveResult and steers the next Tick. The cached target, pending
 * firing spot and fleeing flag persist between ticks, and OnStop clears the aim and unhooks the
 * weapon. Weapon fire events are hooked to widen spread with distance.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

/// <summary>
/// Updates Destination and FleeTarget variables, controlling source of movement, AimTarget of ToolUser and fires Weapon.
/// <para>
/// Orchestration of <see cref="Brain"/> is as follows:
/// <code>
/// - <see cref="WeaponSelection"/>: switch to best weapon for situation
/// - <see cref="Flee"/>: if too close to target, or doesn't have line of sight
/// - <see cref="Move"/>: move to position in range of target
/// - this node: aims, fires, and provides position where agent stands to target
/// </code>
/// There's no communication between nodes, reasoning is always from world state.
/// </para>
/// </summary>
[NodeDescription("Attack", "Move into attack range and start attacking.")]
public class AttackNode : AiNode
{
    [Tooltip("Desired distance to target as multiple of current weapon effective range.")]
    [Parameter]
    public float DesiredEffectiveRange = 0.9f;
    [Tooltip("Start firing when angle to target is smaller than this value.")]
    [Parameter]
    public float AimThresholdDegrees = 10f;
    [Tooltip("Size of the sphere for line-of-sight sphere casts.")]
    [Parameter]
    public float SightCastRadius = 0.5f;
    [Tooltip("When agent is in range of target and does not have line of sight, it looks for better angle.\r\nThis is distance from target where to look for firing position.")]
    [Parameter]
    public float BetterAngleDistance = 4f;
    /// <summary>
    /// Minimum seconds between firing-spot searches made only because ShouldFlee is set.
    /// </summary>
    private float m_betterAngleTimer = 1f;

    /// <summary>
    /// Ideal weapon effective range against target in gameplay coordinates, i.e.: in Unity meters.
    /// </summary>
    public float WeaponRange => m_weapon.Range * DevSettings.Instance.AIMaxRangeMultiplier;
    /// <summary>
    /// Weapon effective use range against target in gameplay coordinates, i.e.: in Unity meters.
    /// </summary>
    public float WeaponEffectiveRange => m_weapon.EffectiveRange * DevSettings.Instance.AIEffectiveRangeMultiplier;
    /// <summary>
    /// 0, <see cref="AiNode"/> are event-driven.
    /// </summary>
    public override float TickInterval => 0f;

    [SerializeReference]
    public AiNode WeaponSelection;
    [SerializeReference]
    public AiNode Flee;
    [SerializeReference]
    public AiNode Move;
    /// <summary>
    /// Written value - Most desirable target location picked by this node for the Attack/Flee source.
    /// </summary>
    public AiVariable<Vector3> Destination;
    /// <summary>
    /// Written value - If <see cref="ShouldFlee"/> and too close, this is the first fixed target the Agent will flee from.
    /// </summary>
    public AiVariable<GameObject> FleeTarget;
    /// <summary>
    /// Written value - Considered too close away from target.
    /// </summary>
    public AiVariable<float> FleeDistance;

    [Parameter]
    public ToolUser ToolUser;
    [Parameter]
    public NavMeshAgent Agent;
    [Parameter]
    public Target Target;
    [Parameter, Tooltip("When agent is too close to the target, should it flee?")]
    public bool ShouldFlee;

    /// <summary>
    /// Raised with Reload when this node starts a reload.
    /// </summary>
    private AiEvent<AiStateEvent> m_stateEvent;
    private Target m_target;
    private float m_targetDistance;
    private Weapon m_weapon;
    /// <summary>
    /// Null until a movement child thread reports; true on success, false on failure. Tick reads it
    /// once and resets it to null.
    /// </summary>
    private bool? m_moveResult;
    /// <summary>
    /// Pending firing spot chosen by FindBetterAngle; while set, it also raises the too-close
    /// threshold in Tick.
    /// </summary>
    private Vector3? m_betterAngle;
    private bool m_fleeing;
    private float m_lastBetterAngleTime;

    /// <summary>
    /// A successful Flee ends fleeing and stops the child threads, so the next EnableMovement(true)
    /// can spawn Move instead.
    /// </summary>
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (ReferenceEquals(childNode, Flee) && childResult)
        {
            m_fleeing = false;
            StopChildThreads();
        }
        return Tick();
    }

    /// <summary>
    /// A cached spot was found against the old target, so it is dropped.
    /// </summary>
    private void ChangeTarget()
    {
        m_target = Target;
        m_betterAngle = null;
    }

    public override AiResult OnStart()
    {
        m_betterAngle = null;
        return AiResult.Progress;
    }

    /// <summary>
    /// Clears the aim and calls SetWeapon(null), which stops firing and unsubscribes from the
    /// weapon's events.
    /// </summary>
    public override void OnStop()
    {
        ToolUser.AimTarget = null;
        SetWeapon(null);
    }

    public override AiResult Tick()
    {
        // Relies on the implicit conversion from bool to AiResult.
        if (Target == null)
        {
            return false;
        }
        SetWeapon(ToolUser.ActiveTool as Weapon);
        var result = (AiResult)WeaponSelection;
        // A new target restarts WeaponSelection so it can pick a weapon for that target.
        if (m_target != Target)
        {
            ChangeTarget();
            if(WeaponSelection != null)
                result = AiResult.RestartChild(WeaponSelection);
        }
        // Without a weapon held by a user there is nothing to aim or fire, so only the
        // weapon-selection result is returned.
        if (m_weapon == null || m_weapon.User == null)
        {
            return result;
        }
        // Measures from 90% of the agent's height rather than its feet.
        var ownPosition = Agent.transform.position + Agent.transform.up * Agent.height * 0.9f;
        var forwardMinimumRange = m_weapon.AiMinimumRange;
        // Example: AiMinimumRange 2, BetterAngleDistance 4, stoppingDistance 1 with a spot pending
        // gives 2 + max(0, 3.6 - 1) = 4.6 m.
        if (m_betterAngle != null)
            forwardMinimumRange += Mathf.Max(0, BetterAngleDistance * 0.9f - Agent.stoppingDistance);
        var targetPosition = m_target.WorldAimPoint;
        m_targetDistance = m_target.DistanceTo(ownPosition);
        var tooClose = m_targetDistance < forwardMinimumRange;

        // Search distance: fleeing agents take the larger of the two values, others the smaller.
        // Example: 4 + 2 = 6 and 0.9 × 10 = 9 gives 9 when ShouldFlee, else 6.
        var range = ShouldFlee ? Mathf.Max(BetterAngleDistance + m_weapon.AiMinimumRange, DesiredEffectiveRange*WeaponEffectiveRange) : Mathf.Min(BetterAngleDistance + m_weapon.AiMinimumRange, DesiredEffectiveRange*WeaponEffectiveRange);
        var pos = GetPositionNextToTarget(targetPosition);
        // Aims only within 1.4 × WeaponRange; beyond that the aim target is cleared.
        ToolUser.AimTarget = m_targetDistance < WeaponRange * 1.4f ? targetPosition : null;
        // Reloads only an empty weapon that is not already reloading and whose trigger is ready.
        if(m_weapon.Reloader.LoadedAmmoAmount == 0 && !m_weapon.IsReloading && m_weapon.Trigger.IsReady)
        {
            m_stateEvent.Raise(AiStateEnum.Reload);
            m_weapon.Reloader.Reload();
        }
        if(!tooClose)
        {
            if (TryGetHit(out var hitTarget))
            {
                // A shot would reach the target or another enemy, so firing is allowed from here.
                if (hitTarget.IsChildOf(m_target.transform) || IsEnemy(hitTarget))
                {
                    var isFarAway = m_targetDistance > DesiredEffectiveRange * WeaponEffectiveRange;
                    // In range, EnableMovement(false) stops child threads and clears fleeing; out
                    // of range a Move thread is started if none runs.
                    EnableMovement(isFarAway);
                    m_fleeing = false;
                    m_betterAngle = null;
                    if (isFarAway)
                    {
                        Destination.Value = pos;
                    }
                    // When far, the angle is only measured while moving; when close, the agent
                    // turns in place toward the target.
                    var angle = isFarAway
                        ? Agent.CalculateAngle(targetPosition)
                        : Agent.RotateTowards(targetPosition);
                    m_weapon.IsFiring = angle < AimThresholdDegrees;
                    return result;
                }
            }
            
            // A pending spot was reached (a move reported) and the target is visible from here:
            // turn toward it, and drop the spot once facing it.
            if (m_betterAngle != null && m_moveResult != null && Agent.HasLineOfSight(Target.gameObject, targetPosition,
                    Layers.MaskPhysicalObject, SightCastRadius, 0.9f, Agent.transform.position))
            {
                if (Mathf.Abs(Agent.RotateTowards(targetPosition)) < 0.1f)
                {
                    m_betterAngle = null;
                }

                return result;
            }
        }
        
        var foundBetterAngle = false;
        // By && precedence: search when a move just finished, when too close with no spot pending,
        // or, with ShouldFlee, when m_betterAngleTimer has elapsed since the last found spot.
        if (m_moveResult != null || m_betterAngle == null && tooClose || ShouldFlee && Time.time - m_lastBetterAngleTime > m_betterAngleTimer)
        {
            if (FindBetterAngle(tooClose, range, forwardMinimumRange, out var candidate))
            {
                m_betterAngle = candidate;
                m_lastBetterAngleTime = Time.time;
                foundBetterAngle = true;
            }
        }
        // A finished move with no new spot leaves nothing to walk to, so the pending spot is
        // cleared.
        if (!foundBetterAngle && m_moveResult != null)
        {
            m_betterAngle = null;
        }
        // Consumed here so the same move result does not trigger another search next tick.
        m_moveResult = null;
        m_weapon.IsFiring = false;

        // Fleeing ends once out of danger or a spot is found; this returns before EnableMovement,
        // so a new movement thread is left to a later tick.
        if ((!tooClose || m_betterAngle != null) && m_fleeing)
        {
            m_fleeing = false;
            StopChildThreads();
            Destination.Value = m_betterAngle ?? Destination.Value;
            return result;
        }
        // Fleeing starts only when too close and no firing spot was found; the Flee child then
        // keeps the agent at least forwardMinimumRange from the target.
        if (m_betterAngle == null && ShouldFlee && !m_fleeing && tooClose)
        {
            m_betterAngle = null;
            m_fleeing = true;
            FleeDistance.Value = forwardMinimumRange;
            FleeTarget.Value = Target.gameObject;
        }
        else if (ShouldFlee && !m_fleeing)
        {
            Destination.Value = m_betterAngle ?? Destination.Value;
        }
        else if (!m_fleeing)
        {
            // Without a spot, walks to the point beside the target from GetPositionNextToTarget.
            Destination.Value = m_betterAngle ?? pos;
        }

        // Spawns Flee or Move only if no child thread is running.
        EnableMovement(true);
        return result;
    }

    private bool TryGetHit(out Transform hitTarget)
    {
        var hit = m_weapon.HitTest(out _, out _);
        if (hit != null)
        {
            hitTarget = hit.transform;
            return true;
        }
        
        hitTarget = null;
        return false;
    }

    /// <summary>
    /// Same weapon is a no-op. Otherwise the agent's current position becomes both the destination
    /// and the pending spot, so the next tick restarts its reasoning from where it stands.
    /// </summary>
    private void SetWeapon(Weapon newWeapon)
    {
        if (m_weapon == newWeapon) return;

        if (m_weapon != null)
        {
            m_weapon.IsFiring = false;
            m_weapon.Event -= OnWeaponEvent;
        }

        m_weapon = newWeapon;
        Destination.Value = Agent.transform.position;
        m_betterAngle = Destination.Value;

        if (m_weapon != null)
        {
            m_weapon.Event += OnWeaponEvent;
        }
    }

    /// <summary>
    /// Widens each shot by the ammo's AI accuracy curve. Example: 15 m to target with WeaponRange
    /// 30 evaluates the curve at 0.5.
    /// </summary>
    private void OnWeaponEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        if (eventType == WeaponEventKind.Fire)
        {
            var range = m_targetDistance / WeaponRange;
            // Without a reloader, default ammo stats supply the curve.
            var ammo = m_weapon.Reloader ? m_weapon.Reloader.LoadedAmmo : AmmoStats.Default;
            var additionalSpread = ammo.AiAccuracySpread.Evaluate(range);
            if (DevSettings.Instance.DebugWeapons)
            {
                Debug.Log($"AI accuracy {additionalSpread:0.0}°@{m_targetDistance:0.0}m ({range*100f:0.}% range)\r\nWeapon accuracy {stats.Spread:0.0}°", m_weapon);
            }
            stats.Spread += additionalSpread;
        }
    }

    /// <summary>
    /// A hit counts as an enemy only if a parent has an IHitTarget component whose object has a
    /// Team hostile to TeamId.Default.
    /// </summary>
    private bool IsEnemy(Transform hitTarget)
    {
        var behaviour = hitTarget.GetComponentInParent<IHitTarget>() as Component;
        if (behaviour == null)
            return false;
        return behaviour.gameObject.TryGetComponentInParent<Team>(out var team) && TeamRelations.IsEnemyOf(team, TeamId.Default);
    }

    /// <summary>
    /// Returns the first child thread of the node now processing, or null when it has none.
    /// </summary>
    private AiThread GetMoveThread()
    {
        foreach (var aiThread in AiThread.Current.GetChildren(AiThread.Current.ProcessingNodeIndex))
        {
            return aiThread;
        }

        return null;
    }

    /// <param name="aimTarget"> target position in world space</param>
    /// <returns> position in world space</returns>
    private Vector3 GetPositionNextToTarget(Vector3 aimTarget)
    {
        // Flattens the aim point to the target's base height, then steps toward the agent by the
        // target's radius. Example: target at origin, agent at (10,0,0), radius 1 gives (1,0,0).
        aimTarget.y = Target.transform.position.y;
        return aimTarget + (Agent.transform.position - aimTarget).normalized * m_target.Radius;
    }

    /// <summary>
    /// Tries at most four random candidates and returns the first that lies on the agent's NavMesh
    /// and has line of sight to the target.
    /// </summary>
    private bool FindBetterAngle(bool isTooClose, float desiredDistance, float minimumRange, out Vector3 destination)
    {
        var targetPosition = m_target.WorldAimPoint;
        for (var i = 0; i < 4; i++)
        {
            Vector3 worldPosition;
            if (isTooClose)
            {
                // Too close: a point desiredDistance from the target on the side away from the
                // agent, shifted sideways at random by up to 6 m along the horizontal
                // perpendicular.
                var direction = Vector3.Normalize(Agent.transform.position - Target.transform.position);
                worldPosition = Target.transform.position + direction * desiredDistance;
                var rotation = 6f;
                var spin = new Vector3(-direction.z, 0, direction.x);
                worldPosition += spin * UnityEngine.Random.Range(-rotation, rotation);
            }
            else
            {
                // Not too close: a random horizontal direction around the target at minimumRange.
                var circle = UnityEngine.Random.insideUnitCircle.normalized;
                worldPosition = Target.transform.position + new Vector3(circle.x, 0, circle.y) * minimumRange;
            }

            // Snaps the candidate to the nearest NavMesh point within 10 m that passes the agent's
            // filter, then checks sight from there.
            if (NavMesh.SamplePosition(worldPosition, out var hit, 10, Agent.GetFilter()) && Agent.HasLineOfSight(
                    Target.gameObject, targetPosition,
                    Layers.MaskPhysicalObject, SightCastRadius, 0.9f, hit.position))
            {
                destination = hit.position;
                return true;
            }
        }

        // The zero vector is only a placeholder; callers use it only when this returns true.
        destination = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Records the child thread's outcome for the next Tick and returns null.
    /// </summary>
    public override AiResult OnEvent(AiEventArgs args)
    {
        if (args.Kind == AiEventKind.ThreadFailure)
        {
            m_moveResult = false;
        }
        else if (args.Kind == AiEventKind.ThreadSuccess)
        {
            m_moveResult = true;
        }
        return null;
    }

    private void EnableMovement(bool enable)
    {
        if (enable)
        {
            if (!HasChildThreads)
            {

                if (m_fleeing )
                {
                    AiThread.Current.SpawnThread("FleeMove", Flee, AiThread.Current.ProcessingNodeIndex);
                }
                else
                {
                    AiThread.Current.SpawnThread("AttackMove", Move, AiThread.Current.ProcessingNodeIndex);
                }
            }
        }
        else
        {
            StopChildThreads();
            m_fleeing = false;
        }
    }

    /// <summary>
    /// Draws a red line from the agent to the cached target's aim point.
    /// </summary>
    private void OnDrawGizmos()
    {
        if(Target != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(Agent.transform.position, m_target.WorldAimPoint);
        }
    }
}

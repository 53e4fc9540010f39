/*
 * Chooses and plays attack moves for an AI agent. TryFindPossibleAttackMove builds an
 * AttackMovePredicate over the set's own move and use-time arrays and asks
 * RandomWeightedExtensions for an index. A move gets weight zero when it is on cooldown, outside
 * its distance and angle zone, or blocked on the NavMesh. OnEvent plays a move from an
 * AttackMoveEvent: it sets the animator trigger, invokes the triggered event and schedules the
 * finished event after the move's Duration. Use times start at float.MinValue in Awake, are read
 * by the predicate and are writable through UseTimes.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class AttackMoveSet : EventHandlerBehaviour<AttackMoveEvent>
{
    public struct AttackMovePredicate : IWeightedPredicate<int>
    {
        public float[] MoveUseTimes;
        public AttackMoveDefinition[] AttackMoves;
        public NavMeshAgent Agent;
        public Transform Target;

        /// <summary>
        /// Checks run from cheapest to costliest, with the NavMesh raycast last, and any failure
        /// returns 0 to exclude the move.
        /// </summary>
        public float GetWeight(int value)
        {
            var useTimes = MoveUseTimes[value];
            var move = AttackMoves[value];
            
            // The comparison is strict: with a use time of 10 and a Cooldown of 3, the move is
            // allowed again only once Time.time exceeds 13.
            var cooldownValid = Time.time > useTimes + move.Cooldown;
            if (!cooldownValid)
                return 0;

            if (!IsInsideTargetZone(Agent.transform, Target, move))
                return 0;

            if (!IsTheOffsetOnNavMesh(Agent, move))
                return 0;

            return move.ProbabilityOfTheAttack;
        }
    }
    
    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_attackMoves")]
    private AttackMoveDefinition[] m_moves = EmptyArray<AttackMoveDefinition>.Value;
    
    [NotNull]
    [SerializeField]
    private Animator m_animator;

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_networkIdentity")]
    private NetworkIdentity m_identity;

    [SerializeField]
    [Tooltip("Event raised when attack move is triggered")]
    private UnityEvent m_attackTriggeredEvent;
    
    [SerializeField]
    [Tooltip("Event raised when the attack move finishes")]
    private UnityEvent m_attackFinishedEvent;
    
    private float[] m_moveUseTimes = EmptyArray<float>.Value;

    public Animator Animator => m_animator;
    public NetworkIdentity Identity => m_identity;
    public ReadOnlySpan<AttackMoveDefinition> Moves => m_moves;
    public Span<float> UseTimes => m_moveUseTimes;

    protected override void Awake()
    {
        base.Awake();
        m_moveUseTimes = new float[m_moves.Length];
        // float.MinValue makes every move's cooldown pass from the start, because float.MinValue
        // plus any normal Cooldown stays far below Time.time.
        ArrayHelper.Fill(m_moveUseTimes, float.MinValue);
    }

    protected override void OnEvent(AttackMoveEvent args)
    {
        // AttackMoveIndex must be a valid index into m_moves, or this throws.
        m_animator.SetTrigger(m_moves[args.AttackMoveIndex].AttackAnimationTriggerName);
        
        m_attackTriggeredEvent.Invoke();
        
        // The callback receives the set as its parameter instead of capturing this.
        SchedulerBehaviourExtensions.OnUpdate(this, m_moves[args.AttackMoveIndex].Duration, (AttackMoveSet s) =>
        {
            s.m_attackFinishedEvent.Invoke();
        }, false);
        
    }

    public bool TryFindPossibleAttackMove(NavMeshAgent agent, Transform target, out int index)
    {
        // Declared without new, so every field must be assigned before use; a field added to the
        // struct must also be set here.
        AttackMovePredicate predicate;
        predicate.Agent = agent;
        predicate.Target = target;
        predicate.AttackMoves = m_moves;
        predicate.MoveUseTimes = m_moveUseTimes;

        return RandomWeightedExtensions.TryGetRandomIndex(m_moves.Length, predicate, out index);
    }
    
    private static bool IsInsideTargetZone(Transform agent, Transform target, AttackMoveDefinition attack)
    {
        //Check distance
        var distance = Vector3.Distance(target.position, agent.position);
        // Both bounds are exclusive: with MinTriggerDistance 2 and MaxTriggerDistance 8, distances
        // 2 and 8 fail and 5 passes.
        if (distance <= attack.MinTriggerDistance || distance >= attack.MaxTriggerDistance)
            return false;

        //Check angles
        GetAngles(agent, target, out var azimuth, out var elevation);

        //Check angle limits
        return IsWithinLimits(azimuth,attack.MinAngles.x,attack.MaxAngles.x) && IsWithinLimits(elevation, attack.MinAngles.y, attack.MaxAngles.y);
    }

    private static bool IsTheOffsetOnNavMesh(NavMeshAgent agent, AttackMoveDefinition attack)
    {
        // A zero offset skips the check. Otherwise NavMesh.Raycast returns true when something
        // blocks the path from the agent to the offset point, given in the agent's local space. So
        // the move is allowed only when that path is clear.
        return attack.NavMeshCheckOffset == Vector3.zero ||
               !NavMesh.Raycast(
                   agent.transform.position,
                   agent.transform.TransformPoint(attack.NavMeshCheckOffset), out _,
                   agent.GetFilter());
    }
    
    private static bool IsWithinLimits(float angle, float minAngle, float maxAngle)
    {
        minAngle = MathUtil.Wrap(minAngle, 0, 360);
        maxAngle = MathUtil.Wrap(maxAngle, 0, 360);
        // Equal limits after wrapping accept every angle, so 0 and 360 also mean the full circle.
        if (minAngle == maxAngle)
            return true;
        
        if (minAngle <= angle && angle <= maxAngle)
            return true;
        
        // Handles a zone that crosses 0: with limits 315 and 45, angle 10 passes here and 180
        // fails.
        if (maxAngle < minAngle && (angle <= maxAngle || angle >= minAngle))
            return true;

        return false;
    }
    
    private static void GetAngles(Transform agent, Transform target, out float azimuth, out float elevation)
    {
        var direction = agent.transform.forward;
        AzimuthElevation agentForward = new AzimuthElevation(ref direction);
        direction = target.transform.position - agent.transform.position;
        AzimuthElevation toTarget = new AzimuthElevation(ref direction);
        
        // The differences are wrapped into 0..2π and converted to degrees. A target dead ahead
        // gives 0, and a small offset to one side lands near 360.
        azimuth = ConvertAngle(agentForward.Azimuth - toTarget.Azimuth);
        elevation = ConvertAngle(agentForward.Elevation - toTarget.Elevation);
    }

    private static float ConvertAngle(float angle)
    {
        return MathUtil.Wrap(angle, 0, Mathf.PI * 2f) * Mathf.Rad2Deg;
    }
    
}

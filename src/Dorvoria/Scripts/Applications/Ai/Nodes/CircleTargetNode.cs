using System;
using UnityEngine;
using UnityEngine.AI;

[NodeDescription("CircleTarget", "Move into attack range and start circling target, used for turret-based enemies")]
public class CircleTargetNode : AiNode, IAiNodeDebug
{
    /// <summary>
    /// Minimum range to target
    /// </summary>
    [Parameter, Tooltip("Minimum range to target")]
    public float MinimumRange = 20f;

    /// <summary>
    /// Desired range to target
    /// </summary>
    [Parameter, Tooltip("Desired range to target")]
    public float DesiredRange = 40f;

    /// <summary>
    /// Maximum range to target
    /// </summary>
    [Parameter, Tooltip("Maximum range to target")]
    public float MaximumRange = 50f;

    /// <summary>
    /// Size of the sphere for line-of-sight sphere casts.
    /// </summary>
    [Parameter, Tooltip("Size of the sphere for line-of-sight sphere casts.")]
    public float SightCastRadius = 0.5f;

    /// <summary>
    /// Tangent angle at which to circle target, range 15-120 degrees
    /// </summary>
    [Parameter, Tooltip("Tangent angle at which to circle target, range 15-120 degrees")]
    public float TangentAngle = 60f;

    /// <summary>
    /// Minimum time after which can agent switch the circling direction
    /// </summary>
    [Parameter, Tooltip("Minimum time after which can agent switch the circling direction")]
    public float MinimumFlipTime = 8f;

    /// <summary>
    /// Time after which the agent reaches minimum range to target, when there's no Line-of-Sight
    /// </summary>
    [Parameter, Tooltip("Time after which the agent reaches minimum range to target, when there's no Line-of-Sight")]
    public float MinimumRangeTime = 10f;

    /// <summary>
    /// Move node
    /// </summary>
    [SerializeReference]
    public AiNode Move;

    /// <summary>
    /// Destination result variable
    /// </summary>
    public AiVariable<Vector3> Destination;

    [Parameter]
    public NavMeshAgent Agent;

    [Parameter] 
    public Target Target;

    [Parameter] 
    public Transform AimOrigin;

    [Parameter] 
    public Team Team;
    
    [Parameter, Tooltip("Optional target provider to directly set target for the turret")]
    public TurretTargetProvider TargetProvider;

    // result of the move thread since the last destination update
    private bool? m_moveResult;

    // time of last movement update
    private float m_lastUpdateTime;

    // range to target from the last movement update
    private float m_range;

    private float m_lastVisibleTime;       // time of last sight

    // time from last flipping direction
    private float m_lastFlipTime;

    // agent moving left (counter-clockwise)
    private bool m_direction;


    public override float TickInterval => 1f;

    public Vector3 AimOriginPosition => AimOrigin == null ? Agent.transform.position : AimOrigin.position;
    
    /// <inheritdoc />
    public override AiResult OnStart()
    {
        m_range = DesiredRange;
        m_direction = UnityEngine.Random.value > 0.5f;
        return AiResult.Progress;
    }

    /// <inheritdoc />
    public override void OnStop()
    {
        if (TargetProvider != null)
            TargetProvider.Target = default;
    }

    /// <inheritdoc />
    public override AiResult Tick()
    {
        if (Target == null)
            return false;

        UpdateMovement_Tangents();
        return null;
    }
    
    /// <summary>
    /// Updates movement by raycasting.
    /// </summary>
    private void UpdateMovement_Tangents()
    {
        Vector3 origin = Agent.transform.position;

        // do sphere sight check
        float radiusScale = AimOrigin == null ? 0.9f : 0f; // decrease radius if no aim origin - probably agent's body
        var targetPos = Target.WorldAimPoint;
        var contactHull = Agent.LineOfSightCast(targetPos, Layers.MaskPhysicalObject, SightCastRadius, radiusScale, AimOriginPosition);

        bool inSight = contactHull != null && contactHull.IsChildOf(Target.transform);

        // no sight, allow usage of turret turrets around ourselves
        if (!inSight && contactHull != null)
        {
            var contactTeam = contactHull.GetComponentInParent<Team>();
            if (contactTeam != null && TeamRelations.IsEnemyOf(Team, contactTeam))
                inSight = true;
        }

        m_lastUpdateTime = Time.time;
        if (inSight)
            m_lastVisibleTime = m_lastUpdateTime;

        // update target provider
        if (TargetProvider != null)
            TargetProvider.Target = inSight ? Target : null;

        // flip direction if enemy is not in sight for too long
        bool directionChanged = false;
        if (m_lastUpdateTime - m_lastVisibleTime > MinimumFlipTime && m_lastUpdateTime - m_lastFlipTime > MinimumFlipTime)
        {
            m_direction = !m_direction;
            m_lastFlipTime = m_lastUpdateTime + MinimumFlipTime * 0.5f;
            directionChanged = true;
        }

        // remap range
        float notInSightTimer = Time.time - m_lastVisibleTime;
        float minRange = inSight ? DesiredRange : MinimumRange;
        m_range = Mathf.Lerp(DesiredRange, minRange, Mathf.Clamp01(notInSightTimer / MinimumRangeTime));

        // recalculate destination if necessary
        if (inSight || m_moveResult != null || directionChanged)
        {
            m_moveResult = null;
            Vector3 tangentSpot = CalculateTangentSpot(origin, targetPos, m_range, m_direction ? TangentAngle : -TangentAngle);
            Destination.Value = tangentSpot;
        }

        EnableMovement(true);
    }

    /// <summary>
    /// Calculates tangent spot, where agent should move to keep the target in sight
    /// </summary>
    /// <param name="agentPos">Agent's current position</param>
    /// <param name="targetPos">Target's current position</param>
    /// <param name="distance">Desired distance from the target</param>
    /// <param name="angle">Desired angle at which to calculate the tanget</param>
    /// <returns></returns>
    private Vector3 CalculateTangentSpot(Vector3 agentPos, Vector3 targetPos, float distance, float angle)
    {
        var rot = Quaternion.AngleAxis(angle, Vector3.up);
        Vector3 vec = agentPos - targetPos;
        vec.y = 0;
        vec = vec.normalized;
        return targetPos + rot * vec * distance;
    }

    /// <inheritdoc />
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return null;
    }

    /// <inheritdoc />
    public override AiResult OnEvent(AiEventArgs args)
    {
        // update move result flag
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

    /// <summary>
    /// Enables or disables movement.
    /// </summary>
    /// <param name="enable"></param>
    private void EnableMovement(bool enable)
    {
        if (!enable)
        {
            StopChildThreads();
            return;
        }

        if (!HasChildThreads)
            AiThread.Current.SpawnThread("AttackMove", Move, AiThread.Current.ProcessingNodeIndex);
    }
    
    public void DebugDraw(in AiBrainDebugData data)
    {
        if (Target != null)
        {
            // draw line from turret
            var target = Target.WorldAimPoint;
            bool inSight = m_lastUpdateTime == m_lastVisibleTime;
            Color lineColor = inSight ? Color.red : Color.grey;

            var brain = data;
            brain.DrawLine(AimOriginPosition, target, lineColor);

            // draw point at max range
            brain = data;
            brain.DrawCircle(target, Vector3.up, Color.red, m_range, 32f);
        }
    }
}

/*
 * Decides where a NavMesh agent should go relative to a target and when to swap walking for a
 * ballistic jump. Each Tick samples the target onto the NavMesh and switches between a close mode
 * and a ranged mode, with a cooldown between switches. The close mode walks to the target's
 * NavMesh point; the ranged mode picks a point on a ring around the target. It writes Destination
 * and returns the Move child. After a new destination, a long or partial path schedules
 * capsule-overlap checks for several jump arcs. A later Tick picks the fastest clear arc, fills
 * the jump variables and returns Jump.
 */
using UnityEngine;
using UnityEngine.AI;
using Unity.Collections;
using Unity.Jobs;

/// <summary>
/// Move and Jump are returned from Tick as the next node to run; the AiVariable fields are the
/// shared values this node writes.
/// </summary>
[NodeDescription("SpiderMovement", "Decide where the spider should move")]
public class SpiderMovementNode : AiNode
{
    [SerializeReference]
    public AiNode Move;

    /// <summary>
    /// Returned only when TryJump finds an arc with no overlapping colliders; when it finishes,
    /// OnChildFinished clears the jumping state.
    /// </summary>
    [SerializeReference]
    public AiNode Jump;

    public AiVariable<Vector3> Destination;

    public AiVariable<Vector3> JumpDirection;

    public AiVariable<Vector3> JumpStartPoint;

    /// <summary>
    /// JumpTime, JumpSpeed, JumpDirection and JumpStartPoint are all written together by StartJump
    /// from the chosen curve.
    /// </summary>
    public AiVariable<float> JumpTime;

    public AiVariable<float> JumpSpeed;

    /// <summary>
    /// Set false by StartJump and back to true on start and when the Jump child finishes.
    /// </summary>
    public AiVariable<bool> CanAttack;

    [Parameter]
    public NavMeshAgent Agent;

    [Parameter]
    public NavMeshMovement Movement;

    [Parameter]
    public Target Target;

    [Parameter]
    [Tooltip("From where the turret casts rays to check if it can hit things")]
    public Transform TurretMuzzle;

    [Parameter]
    [Tooltip("Shooting range limit (is added/subtracted to the ideal shooting range and in that range the spider is looking for a suitable location) ")]
    public float ShootingRangeLimit = 5f;

    [Parameter]
    [Tooltip("Size of the sphere for line-of-sight sphere casts.")]
    public float SightCastRadius = 0.5f;

    [Parameter]
    [Tooltip("How many times does the walk path have to be longer (in comparision to the direct line) for the spider to consider jumping")]
    public float MinimalPathMultiplier = 1.5f;

    /// <summary>
    /// Used as the target position only while Target is null; it is separate from
    /// m_lastTargetPosition.
    /// </summary>
    [Parameter]
    public Vector3 LastTargetPosition;

    /// <summary>
    /// Seconds after a mode switch during which Tick keeps the current mode even if the distance
    /// test would switch it.
    /// </summary>
    [Parameter]
    public float ModeChangeCooldown;

    /// <summary>
    /// Destination that FindJumpPaths measures the jump distance to and aims its arcs at.
    /// </summary>
    private Vector3 m_lastDestination;

    [Parameter]
    [Tooltip("Minimal distance for the spider to consider jumping")]
    public float MinimalJumpDistance = 4f;

    [Parameter]
    [Tooltip("Maximum distance for the spider to consider jumping")]
    public float MaximumJumpDistance = 20f;

    [Parameter]
    [Tooltip("Minimal speed of the spider (used for the shortest jumps)")]
    public float MinimalJumpSpeed = 10f;

    [Parameter]
    [Tooltip("Maximum jumping speed of the spider (used for the longest jumps)")]
    public float MaximumJumpSpeed = 20f;

    [Parameter]
    [Tooltip("The radius of the capsule used for jump collision check")]
    public float SpiderJumpCastRadius = 2f;

    [Parameter]
    [Tooltip("The time it takes for the spider to begin jumping")]
    public float SpiderJumpStartTime = 1f;

    [Parameter]
    [Tooltip("The time it takes for the spider to land from the jump")]
    public float SpiderJumpLandTime = 1f;

    [Parameter]
    [Tooltip("Cooldown between attempts to jump")]
    public float SpiderJumpAttemptCooldown = 1f;

    [Parameter]
    [Tooltip("The amount of curves that is used the find the best possible jump curve")]
    public int MaxAmountOfCurves = 4;

    [Parameter]
    [Tooltip("After how much time of the target not moving should the spider try to reposition")]
    public float MaxStandStillTime = 2f;

    [Parameter]
    [Tooltip("Use to adjust the gravity force effecting the spider")]
    public float SpiderWeight;

    /// <summary>
    /// Set when FindNewRangePosition picks a point and cleared whenever any child finishes; when
    /// false during a close-mode cooldown with no usable target sample, Tick returns Progress
    /// instead of Move.
    /// </summary>
    private bool m_moving;

    /// <summary>
    /// Set each time a new Destination is written and cleared once the jump search runs, so each
    /// new destination is checked for a jump at most once.
    /// </summary>
    private bool m_justChangedPath;

    private bool m_jumping;

    /// <summary>
    /// True means close mode (walk to the target's NavMesh point); false means ranged mode (pick a
    /// ring position).
    /// </summary>
    private bool m_meeleRangeMode = true;

    private float m_lastModeChangeTime;

    private CurveJobResults m_jobResults;

    /// <summary>
    /// A default handle means no overlap job is in flight; every check for a pending job compares
    /// against default.
    /// </summary>
    private JobHandle m_job;

    /// <summary>
    /// Earliest Time.time at which a new jump search may begin.
    /// </summary>
    private float m_jumpTimer = 0;

    /// <summary>
    /// Seconds the agent has sat at exactly the same position; past 5 × MaxStandStillTime the
    /// line-of-sight check in FindNewRangePosition is skipped.
    /// </summary>
    private float m_standstillTime = 0;

    /// <summary>
    /// Like m_standstillTime but also reset when Tick forces a re-plan, so it caps how long Tick
    /// keeps returning Move without choosing a new destination.
    /// </summary>
    private float m_standstillTestTime = 0;

    private const float m_gravity = -9.81f;

    [Parameter]
    [Tooltip("The offset of the turret compared to the agent")]
    public Vector3 TurretOffset;

    [Parameter]
    [Tooltip("Ideal distance of the spider from the player when it is in shooting mode")]
    public float IdealShootingDistance;

    [Parameter]
    [Tooltip("How far can the found position on navmesh be from the target position for the spider to move there")]
    public float MinimalCloseRangeDistance;

    [Parameter]
    [Tooltip("How much does the Targets new position has to be from the last Targets position for the spider to start searching for new path")]
    public float MinimalTriggerDistanceThreshold;

    [Parameter]
    [Tooltip("How far does the new position of the spider has to be from the current position for the spider to start moving")]
    public float MinimalMoveDistanceThreshold;

    /// <summary>
    /// Target position when the last destination was chosen; Tick re-plans once the target moves
    /// far enough from it.
    /// </summary>
    private Vector3 m_lastTargetPosition = Vector3.zero;

    private Vector3 m_lastAgentPosition = Vector3.zero;

    /// <summary>
    /// Zero while walking; positive infinity from StartJump until OnChildFinished sees the Jump
    /// child end and clears m_jumping.
    /// </summary>
    public override float TickInterval
    {
        get
        {
            if (!m_jumping)
            {
                return 0;
            }

            return float.PositiveInfinity;
        }
    }

    /// <summary>
    /// Clears m_moving for either child, and for Jump also restores attacking; the child's result
    /// is passed through unchanged.
    /// </summary>
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (childNode == Jump)
        {
            m_jumping = false;
            CanAttack.Value = true;
        }

        m_moving = false;

        return childResult;
    }

    /// <summary>
    /// Zeroing the remembered positions makes the next Tick re-plan unless the target sits within
    /// the trigger threshold of the origin.
    /// </summary>
    public override AiResult OnStart()
    {
        CanAttack.Value = true;

        m_lastTargetPosition = Vector3.zero;
        m_lastAgentPosition = Vector3.zero;

        // FillJobData and TryJump index Curves up to MaxAmountOfCurves, so the array is resized if
        // that setting changed.
        if (m_jobResults.Curves == null || m_jobResults.Curves.Length != MaxAmountOfCurves)
        {
            m_jobResults.Curves = new Curve[MaxAmountOfCurves];
        }

        return Tick();
    }

    public override void OnStop()
    {
        // Disposing with the job handle defers the release until the job is done, so the job never
        // writes into freed memory.
        if (!m_job.Equals(default(JobHandle)))
        {
            m_jobResults.Results.Dispose(m_job);
            m_job = default;
        }
    }

    public override AiResult Tick()
    {
        Vector3 target = LastTargetPosition;

        if (Target != null)
        {
            target = Target.transform.position;
        }

        // Complete must be called before Results is read on the main thread; resetting the handle
        // lets a new search be scheduled.
        if (!m_job.Equals(default(JobHandle)) && m_job.IsCompleted)
        {
            m_job.Complete();
            m_job = default;
            if (TryJump())
            {
                return Jump;
            }
        }

        if (Time.time > m_jumpTimer)
        {
            // A jump search needs the cooldown to have passed, no job in flight, an unchecked new
            // destination and a finished path calculation.
            if (m_job.Equals(default(JobHandle)) && m_justChangedPath && !Agent.pathPending)
            {
                // A complete path needs at least two corners because IsShortcutNeeded walks
                // corners from index 0; partial paths always qualify.
                if ((Agent.pathStatus == NavMeshPathStatus.PathComplete && Agent.path.corners.Length > 1) || (Agent.pathStatus == NavMeshPathStatus.PathPartial))
                {
                    m_justChangedPath = false;
                    FindJumpPaths();
                }
            }
        }

        // Exact equality, so any movement at all resets both standstill timers.
        if (Agent.transform.position == m_lastAgentPosition)
        {
            m_standstillTime += Time.deltaTime;
            m_standstillTestTime += Time.deltaTime;
        }
        else
        {
            m_lastAgentPosition = Agent.transform.position;
            m_standstillTime = 0;
            m_standstillTestTime = 0;
        }

        // Keep walking while the target moved less than the threshold, e.g. threshold 1 and a 0.8
        // move gives 0.64 < 1, until the agent has stood still for MaxStandStillTime.
        if (Vector3.SqrMagnitude(m_lastTargetPosition - target) < MinimalTriggerDistanceThreshold * MinimalTriggerDistanceThreshold && m_standstillTestTime < MaxStandStillTime)
        {
            return Move;
        }
        else
        {
            m_standstillTestTime = 0;
        }

        // Samples within 20 units using the agent's own area filter; the sample must also be
        // farther than MinimalMoveDistanceThreshold from the agent, otherwise the else branch
        // below runs.
        if (NavMesh.SamplePosition(target, out NavMeshHit hit, 20f, Agent.GetFilter()) && Vector3.SqrMagnitude(Agent.transform.position - hit.position) > MinimalMoveDistanceThreshold * MinimalMoveDistanceThreshold)
        {
            // The target is close to the NavMesh, so it can be reached on foot.
            if (Vector3.SqrMagnitude(hit.position - target) < MinimalCloseRangeDistance * MinimalCloseRangeDistance)
            {
                // Still in ranged mode and inside the cooldown: keep choosing ring positions
                // instead of switching.
                if (!m_meeleRangeMode && Time.time < m_lastModeChangeTime + ModeChangeCooldown)
                {
                    FindNewRangePosition();
                    return Move;
                }
                else if (!m_meeleRangeMode)
                {
                    m_meeleRangeMode = true;
                    m_lastModeChangeTime = Time.time;
                }

                Destination.Value = hit.position;

                m_lastDestination = hit.position;
                m_lastTargetPosition = target;
                m_justChangedPath = true;

                return Move;
            }
            else
            {
                // The target is off the NavMesh here, but close mode is kept during its cooldown
                // by walking to the nearest sampled point.
                if (m_meeleRangeMode && Time.time < m_lastModeChangeTime + ModeChangeCooldown)
                {
                    Destination.Value = hit.position;
                    m_lastDestination = hit.position;

                    m_lastTargetPosition = target;
                    m_justChangedPath = true;

                    return Move;
                }
                else if (m_meeleRangeMode)
                {
                    m_meeleRangeMode = false;
                    m_lastModeChangeTime = Time.time;
                }

                FindNewRangePosition();

                return Move;
            }
        }
        else
        {
            // No usable sample: the target is off the NavMesh or the agent is already near its
            // sampled point.
            if (m_meeleRangeMode && Time.time < m_lastModeChangeTime + ModeChangeCooldown)
            {
                if (!m_moving)
                {
                    return AiResult.Progress;
                }
                return Move;
            }
            else if (m_meeleRangeMode)
            {
                m_meeleRangeMode = false;
                m_lastModeChangeTime = Time.time;
            }

            FindNewRangePosition();

            return Move;
        }
    }

    /// <summary>
    /// Tries 4 random ring points, radius drawn from [Ideal − Limit, Ideal + Limit] (e.g. 10 and 5
    /// give 5 to 15), keeping the one nearest the agent that is far enough from both agent and
    /// current destination. The return value reflects m_justChangedPath, which may have been set
    /// before this call.
    /// </summary>
    private bool FindNewRangePosition()
    {
        if (Target == null)
        {
            return false;
        }

        Vector3 targetAimPoint = Target.WorldAimPoint;

        float min = float.MaxValue;

        Vector3 currentDestination = Destination.Value;

        for (int i = 0; i < 4; i++)
        {
            float newMinimalDist = Random.Range(IdealShootingDistance - ShootingRangeLimit, IdealShootingDistance + ShootingRangeLimit);

            if (NavMesh.SamplePosition(FindRandomPointOnCircle(Agent.transform.position, Target.transform.position, newMinimalDist, 120), out NavMeshHit hit, 20f, Agent.GetFilter()))
            {
                // With the default MaxStandStillTime of 2, after 10 seconds without moving the
                // sight test is dropped so the agent can leave even without a clear shot.
                if (m_standstillTime <= 5 * MaxStandStillTime)
                {
                    // The muzzle is turned into an offset in the agent's local space and added to
                    // the candidate point; TurretOffset is used when no muzzle is assigned.
                    if (
                            !Agent.HasLineOfSight(
                            Target.gameObject, targetAimPoint, Layers.MaskPhysicalObject, SightCastRadius, 0.0f,
                            hit.position + (TurretMuzzle != null
                                ? Agent.transform.worldToLocalMatrix.MultiplyPoint3x4(TurretMuzzle.position)
                                : TurretOffset)
                            ))
                    {
                        continue;
                    }
                }

                if (Vector3.SqrMagnitude(Agent.transform.position - hit.position) > MinimalMoveDistanceThreshold * MinimalMoveDistanceThreshold && Vector3.SqrMagnitude(Agent.transform.position - hit.position) < min && Vector3.SqrMagnitude(currentDestination - hit.position) > MinimalMoveDistanceThreshold * MinimalMoveDistanceThreshold)
                {
                    Destination.Value = hit.position;

                    m_lastDestination = hit.position;

                    m_lastTargetPosition = Target.transform.position;
                    m_moving = true;
                    min = Vector3.SqrMagnitude(Agent.transform.position - hit.position);
                    m_justChangedPath = true;
                }
            }
        }

        return m_justChangedPath;
    }

    /// <summary>
    /// Results hold two entries per curve: 2i for the capsule from takeoff to apex and 2i+1 for
    /// landing to apex. A curve counts only if both found no collider, and the shortest Time wins.
    /// Results are disposed whether or not a curve is chosen.
    /// </summary>
    private bool TryJump()
    {
        if (m_jobResults.Results.IsCreated)
        {
            float bestTime = float.MaxValue;
            int bestCurve = -1;

            for (int i = 0; i < MaxAmountOfCurves; i++)
            {
                if (m_jobResults.Results[i * 2].collider == null)
                {
                    if (m_jobResults.Results[i * 2 + 1].collider == null)
                    {
                        if (bestTime > m_jobResults.Curves[i].Time)
                        {
                            bestTime = m_jobResults.Curves[i].Time;
                            bestCurve = i;
                        }
                    }
                }
            }

            m_jobResults.Results.Dispose();

            if (bestCurve != -1)
            {
                StartJump(m_jobResults.Curves[bestCurve]);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rotates the target-to-agent direction by a random angle in [−angle, angle] about the up
    /// axis, flattens it and steps distance from the target. If the agent is straight above the
    /// target the flattened direction is zero and the target position itself is returned.
    /// </summary>
    private static Vector3 FindRandomPointOnCircle(Vector3 currentPosition, Vector3 targetPosition, float distance, float angle)
    {
        Vector3 currentDir = (currentPosition - targetPosition).normalized;

        float newAngle = UnityEngine.Random.Range(-angle, angle);
        Quaternion rotation = Quaternion.AngleAxis(newAngle, Vector3.up);
        Vector3 newDir = rotation * currentDir;
        newDir.y = 0;
        newDir = newDir.normalized;

        return targetPosition + newDir * distance;
    }

    private void FindJumpPaths()
    {
        // This is the squared distance, so it is compared with squared limits and square-rooted
        // before use.
        float distance = Vector3.SqrMagnitude(Agent.transform.position - m_lastDestination);
        if (distance > MinimalJumpDistance * MinimalJumpDistance && distance < MaximumJumpDistance * MaximumJumpDistance)
        {
            if (IsShortcutNeeded(Agent.transform.position, m_lastDestination, Agent.path, MinimalPathMultiplier))
            {
                float jumpDistance = Mathf.Sqrt(distance);
                // Speed rises linearly with distance: with Min 4, Max 20 and distance 12 the
                // factor is 1 − 8/16 = 0.5, giving 15 between the default speeds.
                float speed = Mathf.Lerp(MinimalJumpSpeed, MaximumJumpSpeed, 1f - (MaximumJumpDistance - jumpDistance)/(MaximumJumpDistance - MinimalJumpDistance));

                // Cosine between up and the direction from destination to agent, positive when the
                // agent is higher.
                float angleBetween = Vector3.Dot(Vector3.up, (Agent.transform.position - m_lastDestination).normalized);

                float heightDifference = m_lastDestination.y - Agent.transform.position.y;
                float horizontalDistance =
                    Vector2.Distance(new Vector2(Agent.transform.position.x, Agent.transform.position.z),
                        new Vector2(m_lastDestination.x, m_lastDestination.z));

                // The correction scales with gravity, SpiderWeight, that cosine and horizontal
                // distance, with an extra height term when jumping upward; it is subtracted from
                // the speed.
                float power = -m_gravity * SpiderWeight * angleBetween * horizontalDistance / 100f;
                if (Agent.transform.position.y < m_lastDestination.y)
                {
                    power += angleBetween * -m_gravity * SpiderWeight * heightDifference / horizontalDistance / 7f;
                }
            
                speed -= power;

                // Two commands per curve; the array is disposed through the job handle once
                // scheduled, or immediately if filling or scheduling throws.
                NativeArray<OverlapCapsuleCommand> commands = new NativeArray<OverlapCapsuleCommand>(MaxAmountOfCurves * 2, Allocator.TempJob);

                try
                {
                    FillJobData(commands, m_jobResults, Agent, m_lastDestination, speed, SpiderWeight, MaxAmountOfCurves, SpiderJumpCastRadius);
                    m_jobResults.Results = new NativeArray<ColliderHit>(MaxAmountOfCurves * 2, Allocator.TempJob);
                    m_job = OverlapCapsuleCommand.ScheduleBatch(commands, m_jobResults.Results, MaxAmountOfCurves * 2, 1);

                    commands.Dispose(m_job);

                    // The cooldown is only set when a job was actually scheduled.
                    m_jumpTimer = Time.time + SpiderJumpAttemptCooldown;
                }
                catch
                {
                    commands.Dispose();
                }   
            }
        }
    }

    /// <summary>
    /// Starts 5 below the given speed and raises it by 5 per loop pass. The first solvable speed
    /// adds both returned arcs, later ones add only the second. For MaxAmountOfCurves 4 and speed
    /// 15: 10 gives curves 0 and 1, 15 gives 2, 20 gives 3. Passes where CalculateDirection fails
    /// only raise the speed.
    /// </summary>
    private static void FillJobData(NativeArray<OverlapCapsuleCommand> commands, CurveJobResults results, NavMeshAgent agent, Vector3 destination, float speed, float spiderWeight, int MaxAmountOfCurves, float spiderJumpCastRadius)
    {
        int i = 0;
        QueryParameters query = new QueryParameters(Layers.MaskToolRaycast, false,
            QueryTriggerInteraction.Ignore);

        speed -= 5;

        while (i < MaxAmountOfCurves)
        {
            if (BallisticCurve.CalculateDirection(agent.transform.position,
                destination, speed, m_gravity * spiderWeight, 
                out Vector3 normDirection, out float time, 
                out Vector3 apex, out Vector3 normDirection2, out float time2, out Vector3 apex2))
            {
                if (i == 0)
                {
                    // The apex is turned into a world position by adding the agent's position.
                    apex += agent.transform.position;
                    apex2 += agent.transform.position;

                    AddCurveToCommand(commands, results, agent, destination, query, i, normDirection, time, speed, apex, spiderJumpCastRadius);
                    i++;
                    AddCurveToCommand(commands, results, agent, destination, query, i, normDirection2, time2, speed, apex2, spiderJumpCastRadius);
                    i++;
                }
                else
                {
                    apex2 += agent.transform.position;

                    AddCurveToCommand(commands, results, agent, destination, query, i, normDirection2, time2, speed, apex2, spiderJumpCastRadius); ;
                    i++;
                }
            }
            
            speed += 5;
        }
    }

    /// <summary>
    /// Approximates each half of the arc with a straight capsule to the apex, starting radius + 1
    /// above the takeoff or landing point. Results is a struct copy, but Curves is an array
    /// reference, so these writes reach m_jobResults.
    /// </summary>
    private static void AddCurveToCommand(NativeArray<OverlapCapsuleCommand> commands, CurveJobResults results, NavMeshAgent agent, Vector3 destination, QueryParameters query, int curve, Vector3 direction, float time, float speed, Vector3 apex, float spiderJumpCastRadius)
    {
        commands[curve * 2] = new OverlapCapsuleCommand(agent.transform.position + Vector3.up * (spiderJumpCastRadius + 1), apex, spiderJumpCastRadius, query);
        commands[curve * 2 + 1] = new OverlapCapsuleCommand(destination + Vector3.up * (spiderJumpCastRadius + 1), apex, spiderJumpCastRadius, query);
        results.Curves[curve].Direction = direction;
        results.Curves[curve].Time = time;
        results.Curves[curve].Speed = speed;
    }

    /// <summary>
    /// Hands the chosen arc to the Jump child through the shared variables and records where the
    /// jump began.
    /// </summary>
    private void StartJump(Curve curve)
    {
        JumpTime.Value = curve.Time;
        JumpDirection.Value = curve.Direction;
        JumpSpeed.Value = curve.Speed;
        CanAttack.Value = false;
        m_jumping = true;
        JumpStartPoint.Value = Agent.transform.position;
    }

    /// <summary>
    /// A partial path always needs a shortcut. Otherwise the corner lengths are summed and checked
    /// against straight distance × multiplier. For example, straight 10 and multiplier 1.5 give 15;
    /// segments of 8 and 8 exceed it at the second corner.
    /// </summary>
    private static bool IsShortcutNeeded(Vector3 currentPosition, Vector3 targetPosition, NavMeshPath path, float pathMultiplier)
    {
        if (path.status == NavMeshPathStatus.PathPartial)
        {
            return true;
        }

        float pathLength = Vector3.Magnitude(currentPosition - targetPosition) * pathMultiplier;
        float cornerSum = 0;
        Vector3 corner = path.corners[0];
        for (int i = 1; i < path.corners.Length; i++)
        {
            cornerSum += Vector3.Magnitude(corner - path.corners[i]);
            if (cornerSum > pathLength)
            {
                return true;
            }
            corner = path.corners[i];
        }

        return false;
    }

    private struct Curve
    {
        public Vector3 Direction;
        public float Time;
        public float Speed;
    }

    /// <summary>
    /// Curves is indexed by curve number and Results by twice that, matching the command layout in
    /// AddCurveToCommand.
    /// </summary>
    private struct CurveJobResults
    {
        public NativeArray<ColliderHit> Results;
        public Curve[] Curves;
    }
}

/*
 * Drives a drone around its target. Every tick it points DroneMovement at the target and picks a
 * new navmesh destination: either a flyby point nearly across from the drone, or the next step
 * along a circle of CirclingRadius. GetPointOnCircle builds both kinds of point by rotating the
 * horizontal target-to-agent direction by an angle in radians and snapping the result to the
 * navmesh.
 */
using System;
using Rock;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

[NodeDescription("Drone Attack", "Drone behaviour for attacking the player.")]
public class DroneAttackNode : AiNode
{
    /// <summary>
    /// Distance from the player at which the drone should fail attacking
    /// </summary>
    [Parameter]
    [Tooltip("Distance from the player at which the drone should fail attacking")]
    public float MaxDistance;

    /// <summary>
    /// Radius of a circle in which the drone will be flying around the player
    /// </summary>
    [Parameter]
    [Tooltip("Radius of a circle in which the drone will be flying around the player")]
    public float CirclingRadius;

    /// <summary>
    /// Probability of direction change when circling around the player
    /// </summary>
    [Parameter]
    [Tooltip("Probability of direction change when circling around the player")]
    public float DirectionChangeProbability;

    /// <summary>
    /// Probability of intiating a flyby attack
    /// when deciding what to do next
    /// </summary>
    [Parameter]
    [Tooltip("Probability of initiating a flyby attackwhen deciding what to do next")]
    public float FlybyProbability;

    /// <summary>
    /// Move node
    /// </summary>
    [SerializeReference]
    public AiNode Move;

    [Parameter]
    public NavMeshAgent Agent;

    [Parameter]
    public Target Target;

    [Parameter]
    public DroneMovement DroneMovement;

    [SerializeReference]
    public AiNode RotateTo;
    
    /// <summary>
    /// Flipped at random in Tick; true selects the negative circling angle.
    /// </summary>
    private bool m_movingLeft;

    public override float TickInterval => 1.5f;

    public override AiResult OnStart()
    {
        return AiResult.Progress;
    }

    public override void OnStop()
    {
        // Clears the tracked target and pauses movement so the drone stops flying once the node
        // stops.
        if (DroneMovement != null)
        {
            DroneMovement.Target = null;
            DroneMovement.Movement.Pause();
        }
    }

    public override AiResult Tick()
    {
        if (DroneMovement != null)
            DroneMovement.Target = Target != null ? Target.transform : null;

        // One roll chooses flyby or circling. Direction can flip only when circling, and a failed
        // point lookup keeps the previous destination.
        if (Random.value < FlybyProbability)
        {
            if (GetFlybyPoint(out var flybyPoint))
            {
                DroneMovement.Destination = flybyPoint;
            }
        }
        else
        {
            if (Random.value < DirectionChangeProbability)
                m_movingLeft = !m_movingLeft;

            // 0.8 radians is about 46 degrees, so each step moves the drone part way around the
            // circle from its current bearing.
            if (GetPointOnCircle(m_movingLeft ? -0.8f : 0.8f, CirclingRadius,
                    out var circlePoint))
            {
                DroneMovement.Destination = circlePoint;
            }
        }

        return AiResult.Progress;
    }

    public bool GetFlybyPoint(out Vector3 outPoint)
    {
        // The parity of the current millisecond picks a side. At 12.345 s, 12345 is odd, giving
        // -2.8 radians: roughly 160 degrees, almost opposite the drone's current side.
        var r = (int)(Time.time * 1000) % 2 == 0 ? 1f : -1f;
        float angle = r * 2.8f;

        return GetPointOnCircle(angle, CirclingRadius, out outPoint);
    }

    public bool GetPointOnCircle(float angle, float radius, out Vector3 outPoint)
    {
        outPoint = Vector3.zero;

        if (Target == null || Agent == null)
            return false;

        Vector3 centerPos = Target.transform.position;

        Vector3 dir = Agent.transform.position - centerPos;
        dir.y = 0f;

        // Fails when the agent is nearly straight above the target, where there is no horizontal
        // bearing.
        if (dir.sqrMagnitude < 0.0001f)
            return false;

        dir = dir.normalized;

        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);

        Vector3 point = Vector3.zero;

        // This is a 2D rotation in the XZ plane, so point stays unit length.
        point.x = cos * dir.x - sin * dir.z;
        point.z = sin * dir.x + cos * dir.z;

        var filter = new NavMeshQueryFilter()
        {
            agentTypeID = Agent.agentTypeID,
            areaMask = NavMesh.AllAreas,
        };

        Vector3 raycastTo = centerPos + point;
        Vector3 wantedPos = centerPos + (point * radius);
        // The cast runs from one unit out to the wanted spot. A distance of zero, or one beyond
        // the radius plus 0.1, falls back to the nearest navmesh point within 5 units of
        // wantedPos.
        NavMesh.Raycast(raycastTo, wantedPos, out NavMeshHit hitEdge, filter);
        if (hitEdge.distance <= 0f || hitEdge.distance > radius + 0.1f)
        {
            if (!NavMesh.SamplePosition(wantedPos, out hitEdge, 5f, filter))
                return false;
        }

        outPoint = hitEdge.position;
        return true;
    }
}

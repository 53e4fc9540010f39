using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// What AI nodes ask of their NavMesh agent: its query filter, turning towards a point, line of sight, and off-mesh links.
/// </summary>
public static class NavMeshAgentExtensions
{
    public static NavMeshQueryFilter GetFilter(this NavMeshAgent agent)
    {
        return new NavMeshQueryFilter { agentTypeID = agent.agentTypeID, areaMask = agent.areaMask };
    }

    /// <summary> Horizontal angle (degrees) between the agent's forward and the direction to the position. </summary>
    public static float CalculateAngle(this NavMeshAgent agent, Vector3 position)
    {
        var direction = Vector3.ProjectOnPlane(position - agent.transform.position, Vector3.up);
        return direction.sqrMagnitude > 0 ? Vector3.Angle(Vector3.ProjectOnPlane(agent.transform.forward, Vector3.up), direction) : 0;
    }

    public static float RotateTowards(this NavMeshAgent agent, Vector3 position) => agent.RotateTowards(position, agent.angularSpeed);

    /// <summary> Turns the agent around the up axis towards the position at the speed (degrees a second); returns the angle left. </summary>
    public static float RotateTowards(this NavMeshAgent agent, Vector3 position, float angularSpeed)
    {
        var direction = Vector3.ProjectOnPlane(position - agent.transform.position, Vector3.up);
        if (direction.sqrMagnitude == 0)
            return 0;

        var target = Quaternion.LookRotation(direction, Vector3.up);
        agent.transform.rotation = Quaternion.RotateTowards(agent.transform.rotation, target, angularSpeed * Time.deltaTime);
        return agent.CalculateAngle(position);
    }

    /// <summary>Casts from the origin (moved out of the agent's body) to the target position; what was hit first, else null.</summary>
    public static Transform LineOfSightCast(this NavMeshAgent agent, Vector3 targetPosition, int layerMask, float castRadius, float radiusScale, Vector3 origin)
    {
        var ray = targetPosition - origin;
        float distance = ray.magnitude;
        if (distance == 0)
            return null;

        var direction = ray / distance;
        float offset = castRadius * radiusScale;
        var start = origin + direction * offset;
        bool hit = castRadius > 0
            ? Physics.SphereCast(start, castRadius, direction, out var hitInfo, distance - offset, layerMask, QueryTriggerInteraction.Ignore)
            : Physics.Raycast(start, direction, out hitInfo, distance - offset, layerMask, QueryTriggerInteraction.Ignore);
        return hit && !hitInfo.transform.IsChildOf(agent.transform) ? hitInfo.transform : null;
    }

    /// <summary> Whether nothing but the target stands between the origin and the target position. </summary>
    public static bool HasLineOfSight(this NavMeshAgent agent, GameObject target, Vector3 targetPosition, int layerMask, float castRadius, float radiusScale, Vector3 origin)
    {
        var contact = agent.LineOfSightCast(targetPosition, layerMask, castRadius, radiusScale, origin);
        return contact == null || contact.IsChildOf(target.transform);
    }

    /// <summary> Moves the agent along its off-mesh link at its speed (facing along the link when strict), completing the link at its end. </summary>
    public static void FollowLink(this NavMeshAgent agent, bool strictRotation = true)
    {
        var link = agent.currentOffMeshLinkData;
        var position = Vector3.MoveTowards(agent.nextPosition, link.endPos, agent.speed * Time.deltaTime);
        var direction = Vector3.ProjectOnPlane(link.endPos - link.startPos, Vector3.up);
        if (strictRotation && direction.sqrMagnitude > 0)
            agent.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);

        agent.nextPosition = position;
        if (position == link.endPos)
            agent.CompleteOffMeshLink();
    }

    /// <summary> Area of the link the agent is on, -1 when it is on none. </summary>
    public static int GetLinkArea(this NavMeshAgent agent)
    {
        return agent.isOnOffMeshLink && agent.navMeshOwner is NavMeshLink link ? link.area : -1;
    }

    /// <summary> Area of the NavMesh under the agent, -1 when it is off the mesh. </summary>
    public static int GetMeshArea(this NavMeshAgent agent)
    {
        if (!NavMesh.SamplePosition(agent.nextPosition, out var hit, 1f, agent.areaMask) || hit.mask == 0)
            return -1;

        int area = 0;
        while ((hit.mask & (1 << area)) == 0)
            area++;
        return area;
    }
}

/*
 * On the server, moves a drone that is surfacing with a destination to the nearest NavMesh point
 * within the search distance, using the drone's agent id and area mask. It keeps the original
 * rotation and re-deploys to the adjusted placement.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

/// <summary>
/// Adjust position of the drone to align with navmesh when going to surface
/// </summary>
public class HelperDroneAdjustPlacement : MonoBehaviour
{
    [SerializeField]
    private float m_navMeshSearchDistance = 5f;
    [NotNull]
    [SerializeField]
    private HelperDrone m_drone;
    private Action m_stateChangedHandler;

    private void Awake()
    {
        // Cached delegate so the same instance is added in OnEnable and removed in OnDisable.
        m_stateChangedHandler = OnStateChanged;
    }
    private void OnEnable()
    {
        m_drone.StateChanged += m_stateChangedHandler;
    }
    private void OnDisable()
    {
        m_drone.StateChanged -= m_stateChangedHandler;
    }

    private void OnStateChanged()
    {
        if (NetworkServer.active)
        {
            if (m_drone.CurrentState == HelperDroneState.GoingSurface && m_drone.HasDestination)
            {
                // If no NavMesh point lies within range, the drone keeps its original destination.
                if (NavMesh.SamplePosition(m_drone.Destination.Position, out NavMeshHit hit, m_navMeshSearchDistance, new NavMeshQueryFilter { agentTypeID = m_drone.AgentId, areaMask = m_drone.AreaMask }))
                {
                    VerticalPlacement placement = new VerticalPlacement(hit.position, m_drone.Destination.Rotation);
                    placement.Transform.AssignTo(m_drone.transform);
                    // GoingSurface has already started its timer, so Deploy only updates and
                    // replicates the destination. AtDestination stays true because the transform
                    // was moved first.
                    m_drone.Deploy(placement);
                }
            }
        }
    }
}

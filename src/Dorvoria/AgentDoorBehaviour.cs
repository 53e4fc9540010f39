/*
 * Moves a navmesh agent across an off-mesh link whose owner carries a NavMeshDoor. IsActive claims
 * only such links, and OnEnter caches the door components. OnUpdate runs each frame: it opens the
 * door, schedules its automatic close, and advances the agent once the door stops animating.
 * OnLeave clears the cache, and OnUpdate relies on OnEnter having set m_door first.
 */
using UnityEngine;
using UnityEngine.AI;

public class AgentDoorBehaviour : AgentMovementBehaviour
{
    [SerializeField]
    [Tooltip("Automatically close the door after time elapses")]
    private float m_closeDoorAfter = 3;

    [SerializeField]
    [Tooltip("Minimum distance from the door for agent to close it")]
    private float m_minimumDistance = 4;

    [NotNull]
    [SerializeField]
    private Health m_agentHealth;

    private NavMeshDoor m_navMeshDoor;
    private DoorAgentClose m_doorClose;
    private DoorUseAnimation m_door;

    public override bool IsActive(NavMeshAgent agent, int area, bool isLink)
    {
        // The base conditions are checked first, then the link owner must have a NavMeshDoor that
        // actually resolves a door.
        return base.IsActive(agent, area, isLink) &&
               agent.navMeshOwner.AsGameObject().TryGetComponentSafe(out NavMeshDoor door) &&
               door.TryGetDoor(out _);
    }

    public override void OnEnter(NavMeshAgent agent, Animator animator)
    {
        base.OnEnter(agent, animator);
        m_navMeshDoor = agent.navMeshOwner.AsGameObject().GetComponent<NavMeshDoor>();
        // The close component is optional, so m_doorClose stays null when it is missing and the
        // close step is skipped.
        m_navMeshDoor.Door.TryGetComponentSafe(out m_doorClose);
        m_door = m_navMeshDoor.Door;
    }

    public override void OnLeave()
    {
        m_navMeshDoor = null;
        m_doorClose = null;
        m_door = null;
        base.OnLeave();
    }

    public override void OnUpdate()
    {
        // TargetState false means the door is not yet headed open.
        if (!m_door.TargetState)
        {
            if (!m_door.CanUseAI)
            {
                // drop path
                var destination = Agent.destination;
                // The agent abandons the link by completing it, warping in place and resetting the
                // path, then restores the same destination so it plans a new route.
                Agent.ActivateCurrentOffMeshLink(false);
                Agent.CompleteOffMeshLink();
                Agent.Warp(Agent.transform.position);
                Agent.ResetPath();
                Agent.destination = destination;
                return;
            }

            if (m_door.CanOpen)
            {
                m_door.Open(true, false);
            }
            else
            {
                // The door can't open yet, so the agent waits on the link and retries next frame.
                return;
            }
        }

        if (m_doorClose != null)
        {
            m_doorClose.CloseAfter(m_agentHealth, m_closeDoorAfter, m_minimumDistance);
        }

        if (!m_door.IsAnimating)
        {
            // The agent only crosses while the door isn't animating, and nextPosition is copied to
            // the transform so the agent visibly moves along the link.
            Agent.FollowLink();
            Agent.transform.position = Agent.nextPosition;
        }
    }
}

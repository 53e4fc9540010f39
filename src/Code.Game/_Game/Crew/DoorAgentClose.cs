/*
 * Closes a door behind an agent. CloseAfter arms a countdown. Update waits until the countdown has
 * expired and the agent has moved far enough away, then calls the door's Open with both flags
 * false and turns itself off. While the agent lives, the pending request is saved and restored
 * through the persistence interfaces.
 */
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.AI;

public class DoorAgentClose : MonoBehaviour, IPersistentBehaviourLateLoad<DataDoorAgentClose>, IPersistentSaveCondition
{
    [NotNull] [SerializeField] private DoorUseAnimation m_door;

    private Health m_agent;

    private float m_remainingTime;
    private float m_minimumDistance;

    private void OnDisable()
    {
        m_agent = null;
        m_remainingTime = 0;
    }

    private void Update()
    {
        m_remainingTime -= Time.deltaTime;

        // A destroyed or dead agent cancels the request.
        if (m_agent == null || m_agent.IsDead)
        {
            enabled = false;
            return;
        }

        if (m_remainingTime <= 0)
        {
            float distSqr = (m_door.transform.position - m_agent.transform.position).sqrMagnitude;
            // Compares squared distances. A minimum of 2 becomes 4; an agent 1.5 away gives 2.25,
            // so the check runs again next frame.
            if (distSqr >= m_minimumDistance * m_minimumDistance)
            {
                if (m_door.CanUseAI)
                {
                    m_door.Open(false, false);
                }

                enabled = false;
            }
        }
    }

    public void CloseAfter(Health agent, float delay, float minimumDistance)
    {        
        m_agent = agent;
        m_remainingTime = delay;
        m_minimumDistance = minimumDistance;

        enabled = true;
    }
    
    /// <summary>
    /// Save reads m_agent, so this guard keeps Save from running without a living agent.
    /// </summary>
    bool IPersistentSaveCondition.ShouldSave()
    {
        return m_agent != null && !m_agent.IsDead;
    }

    void IPersistentBehaviourBase<DataDoorAgentClose>.Save(DataDoorAgentClose data)
    {
        data.Agent = m_agent.SaveReference();
        data.RemainingTime = m_remainingTime;
        data.MinimumDistance = m_minimumDistance;
    }
    
    void IPersistentBehaviourLateLoad<DataDoorAgentClose>.LateLoad(DataDoorAgentClose data)
    {
        // Restoring goes through CloseAfter, which re-enables the component with the saved timer.
        CloseAfter(data.Agent.LoadReference<Health>(), data.RemainingTime, data.MinimumDistance);
    }
}

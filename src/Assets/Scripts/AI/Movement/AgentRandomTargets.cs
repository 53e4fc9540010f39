/*
 * Drives a NavMeshMovement between randomly chosen Targets, switching at random intervals between
 * m_switchTimeMin and m_switchTimeMax. Movement is disabled while the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class AgentRandomTargets : MonoBehaviour
{
    public List<Transform> Targets = new();

    [SerializeField]
    private int m_currentTarget;

    [SerializeField]
    private float m_switchTimeMin = 5f;

    [SerializeField]
    private float m_switchTimeMax = 15f;

    private float m_timeCounter;

    private NavMeshMovement m_movement;

    private System.Random m_random;

    /// <summary>
    /// With the defaults of 5 and 15 this is 10 seconds.
    /// </summary>
    private float MedianSwitchTime => (m_switchTimeMin + m_switchTimeMax)* 0.5f;

    private void GotoCurrentTarget()
    {
        // Wraps a serialized index that is out of range after the list shrinks. Update guards
        // against a Count of zero.
        m_currentTarget %= Targets.Count;
        m_movement.Destination = Targets[m_currentTarget].position;
    }

    private void OnEnable()
    {
        m_movement = GetComponent<NavMeshMovement>();
        m_movement.enabled = true;
    }

    private void OnDisable()
    {
        m_movement.enabled = false;
    }
    
    private void Awake()
    {
        // The seed mixes the timestamp with the instance ID, so agents created together still get
        // different sequences.
        m_random = new System.Random((int)TimeOffset.GetTimestamp().StopwatchTicks + gameObject.GetInstanceID());
        // The first switch comes after 0 to 10 seconds with the defaults, which staggers agents.
        m_timeCounter = (float) m_random.NextDouble() * MedianSwitchTime;
    }

    private void Update()
    {
        if (Targets.Count == 0)
        {
            m_movement.enabled = false;
            return;
        }
        // Restarts movement toward the current target when targets reappear after an empty list.
        if (!m_movement.enabled)
        {
            m_movement.enabled = true;
            GotoCurrentTarget();
        }
        else
        {
            m_timeCounter -= Time.deltaTime;
            if (m_timeCounter < 0)
            {
                // Each later interval falls in [min, max), for example 5 to 15 seconds.
                m_timeCounter = (float)m_random.NextDouble() * (m_switchTimeMax - m_switchTimeMin) + m_switchTimeMin;
                m_currentTarget = m_random.Next(Targets.Count);
                GotoCurrentTarget();
            }
        }
    }
}

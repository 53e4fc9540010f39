/*
 * Moves a NavMeshAgent across its current off-mesh link as a jump. OnEnter sets a vertical launch
 * speed and a duration from the height gap and gravity. Each OnUpdate then applies gravity to the
 * height and moves x and z linearly with elapsed time. Once the time runs out, the link is
 * completed and the agent is placed at the link's end.
 */
using UnityEngine;
using UnityEngine.AI;

public class AgentJumpBehaviour : AgentMovementBehaviour
{
    private Vector3 m_startPosition = Vector3.zero;
    private float m_velocityY;
    private double m_endTime;
    private double m_startTime;

    public override void OnEnter(NavMeshAgent agent, Animator animator)
    {
        base.OnEnter(agent, animator);
        Vector3 endPosition = Agent.currentOffMeshLinkData.endPos + Vector3.up * Agent.baseOffset;
        m_startPosition = agent.transform.position;
        // The launch speed is v = sqrt(2gh). With h=2 and g=9.81 it is about 6.26. Downward jumps
        // start with no vertical speed.
        m_velocityY = endPosition.y > m_startPosition.y ? Mathf.Sqrt(2f * (endPosition.y - m_startPosition.y) * Mathf.Abs(Physics.gravity.y)) : 0f;
        m_startTime = Time.time;
        float jumpDuration = CalculateJumpDuration(m_startPosition, endPosition);
        m_endTime = m_startTime + jumpDuration;
    }

    private static float CalculateJumpDuration(Vector3 start, Vector3 end)
    {
        float heightDifference = end.y - start.y;
        // This is the free-fall time over the height gap, about 0.64 s for 2 m. Level links give
        // zero.
        float t = Mathf.Sqrt(2 * Mathf.Abs(heightDifference) / Mathf.Abs(Physics.gravity.y));
        return t;
    }

    public override void OnUpdate()
    {
        if (Time.time < m_endTime)
        {
            OffMeshLinkData linkData = Agent.currentOffMeshLinkData;
            Vector3 endPosition = linkData.endPos + Vector3.up * Agent.baseOffset;
            m_velocityY += Physics.gravity.y * Time.deltaTime;
            float newY = transform.position.y + m_velocityY * Time.deltaTime;
            // Keeps the height from going past the end height.
            if (Mathf.Abs(newY - m_startPosition.y) > Mathf.Abs(endPosition.y - m_startPosition.y))
            {
                newY = endPosition.y;
            }

            float t = (float)((Time.time - m_startTime) / (m_endTime - m_startTime));
            t = Mathf.Clamp01(t);
            float newX = Mathf.Lerp(m_startPosition.x, endPosition.x, t);
            float newZ = Mathf.Lerp(m_startPosition.z, endPosition.z, t);
            Agent.nextPosition = new Vector3(newX, newY, newZ);
            Agent.transform.position = Agent.nextPosition;
        }
        else
        {
            OffMeshLinkData linkData = Agent.currentOffMeshLinkData;
            // The link data is read before the link is completed.
            Agent.CompleteOffMeshLink();
            Agent.transform.position = linkData.endPos + Vector3.up * Agent.baseOffset;
        }
    }
}

/*
 * Moves a NavMeshAgent across a ladder off-mesh link in two phases. First it walks to the climb
 * start at the agent's speed and, if rotation is driven, turns to face the link owner's forward.
 * Then it climbs to the far end at m_ladderSpeed and completes the link. Start, end and direction
 * are recomputed every update by GetTransforms, from the NavMeshLadder cached in OnEnter or from
 * the raw link endpoints. OnLeave clears the Ladder animator flag and gives rotation back to the
 * agent.
 */
using UnityEngine;
using UnityEngine.AI;

public class AgentLadderBehaviour : AgentMovementBehaviour
{
    [SerializeField] private float m_ladderSpeed = 3f;
    [SerializeField] private bool m_driveRotation = true;

    /// <summary>
    /// Stays false until the agent stands at the climb start and faces the ladder; OnEnter resets
    /// it for each link.
    /// </summary>
    private bool m_reachedStart;
    private NavMeshLadder m_ladder;

    public override void OnEnter(NavMeshAgent agent, Animator animator)
    {
        base.OnEnter(agent, animator);
        m_ladder = agent.navMeshOwner.AsGameObject().GetComponent<NavMeshLadder>();
        m_reachedStart = false;
    }

    public override void OnLeave()
    {
        if (m_driveRotation)
        {
            Agent.updateRotation = true;
        }
        Animator.SetBool(AnimatorHash.Ladder, false);
        base.OnLeave();
    }

    private void GetTransforms(out QTransform start, out QTransform end, out bool startsAtTop)
    {
        var data = Agent.currentOffMeshLinkData;
        if (m_ladder != null)
        {
            start = m_ladder.Bottom;
            end = m_ladder.Top;
            // a is the cost of pairing the link's start with the top and its end with the bottom,
            // and b is the reverse pairing; the cheaper one picks the direction. A link starting
            // near Top gives a small a, so start becomes Top.
            var a = Vector3.Distance(data.startPos, m_ladder.Top.position) + Vector3.Distance(data.endPos, m_ladder.Bottom.position);
            var b = Vector3.Distance(data.startPos, m_ladder.Bottom.position) + Vector3.Distance(data.endPos, m_ladder.Top.position);
            startsAtTop = a < b;
            if (startsAtTop)
                MathUtil.Swap(ref start, ref end);
        }
        else
        {
            // Without a ladder component, both ends take the owner's rotation, or identity when
            // there is no owner object.
            var rot = Agent.navMeshOwner.AsGameObject()?.transform?.rotation ?? Quaternion.identity;
            start = new QTransform(data.startPos, rot);
            end = new QTransform(data.endPos, rot);
            // With no ladder to match against, the agent descends when the link's start is higher
            // than its end.
            startsAtTop = start.Position.y > end.Position.y;
        }
    }

    public override void OnUpdate()
    {
        GetTransforms(out var start, out var end, out bool startsAtTop);
        if (!m_reachedStart)
        {
            // Steps toward the start point at walking speed and keeps the result for the arrival
            // test below.
            var position = Agent.nextPosition = Vector3.MoveTowards(Agent.nextPosition, start.Position, Agent.speed * Time.deltaTime);
            if (position != start.Position)
            {
                Agent.transform.position = Agent.nextPosition;
                return;
            }

            // When descending, the link is completed at once if the agent's transform is already
            // nearer the end than the start.
            if (startsAtTop)
            {
                var mustStart = Agent.transform.position - start.Position;
                var start2 = mustStart.sqrMagnitude;
                var dist = Agent.transform.position - end.Position;
                var end2 = dist.sqrMagnitude;
                if (end2 < start2)
                {
                    Agent.CompleteOffMeshLink();
                }
            }

            if (m_driveRotation)
            {
                Agent.updateRotation = false;
                var owner = Agent.navMeshOwner.AsGameObject();
                // The start counts as reached only once RotateTowards returns under 5, or straight
                // away when the link has no owner object.
                if (owner == null || Agent.RotateTowards(Agent.transform.position + owner.transform.forward) < 5f)
                {
                    m_reachedStart = true;
                }
            }
            else
            {
                m_reachedStart = true;
            }
        }
        else
        {
            Animator.SetBool(AnimatorHash.Ladder,true);
            // A Speed of -1 plays the climb animation in reverse when going down.
            Animator.SetFloat(AnimatorHash.Speed, startsAtTop ? -1 : 1);
            
            if (m_driveRotation)
            {
                Agent.updateRotation = false;
            }
            Agent.nextPosition = Vector3.MoveTowards(
                Agent.transform.position,
                end.Position,
                m_ladderSpeed * Time.deltaTime);

            Agent.transform.position = Agent.nextPosition;
            // MoveTowards returns the target exactly once it is within one step, so this equality
            // does end the climb.
            if (Agent.transform.position == end.Position)
            {
                Agent.CompleteOffMeshLink();
            }
        }
    }
}

/*
 * Steers an agent by choosing NavMesh destinations for a Move child node to follow. Each tick
 * takes the live Target position, or LastTargetPosition when Target is null. It resamples the
 * NavMesh only after that position drifts past MinimalTriggerDistanceThreshold. Ticks where the
 * agent has not moved are counted, and enough of them end the node with Success.
 */
using UnityEngine;
using UnityEngine.AI;

[NodeDescription("SpiderPeriscopeMovement", "Decide where the spider periscope should move")]
public class SpiderPeriscopeMovementNode : AiNode
{
    [SerializeReference]
    public AiNode Move;

    public AiVariable<Vector3> Destination;

    [Parameter]
    public NavMeshAgent Agent;

    [Parameter]
    public Target Target;

    [Parameter]
    public Vector3 LastTargetPosition;

    [Parameter]
    [Tooltip("How much does the Targets new position has to be from the last Targets position for the spider to start searching for new path")]
    public float MinimalTriggerDistanceThreshold;

    [Parameter]
    [Tooltip("How far does the new position of the spider has to be from the current position for the spider to start moving")]
    public float MinimalMoveDistanceThreshold;

    /// <summary>
    /// The target position of the last destination written. It starts at zero, so on the first tick
    /// a target within the trigger distance of the origin skips sampling.
    /// </summary>
    private Vector3 m_targetLastPosition = Vector3.zero;

    private Vector3 m_agentLastPosition = Vector3.zero;

    /// <summary>
    /// Counts ticks where the agent's position was unchanged. It is cleared only when the Move
    /// child succeeds or when the Success exit below fires.
    /// </summary>
    private int m_counter;

    public override float TickInterval
    {
        get
        {
            return 0;
        }
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (childResult)
        {
            // A successful move clears the stalled-tick count.
            m_counter = 0;
        }


        return childResult;
    }

    public override AiResult OnStart()
    {
        return Tick();
    }

    public override void OnStop()
    {
        
    }

    public override AiResult Tick()
    {
        Vector3 target = LastTargetPosition;

        if (Target != null)
        {
            target = Target.transform.position;
        }

        if (m_agentLastPosition == Agent.transform.position)
        {
            m_counter++;
        }
        m_agentLastPosition = Agent.transform.position;

        // On the eleventh tick with an unchanged agent position, the node gives up with Success.
        if (m_counter > 10)
        {
            m_counter = 0;
            return AiResult.Success;
        }

        // Squared distances avoid a square root. With a threshold of 2 the bound is 4, so a target
        // shift of 1.5 (2.25) keeps the current destination.
        if (Vector3.SqrMagnitude(m_targetLastPosition - target)  < MinimalTriggerDistanceThreshold * MinimalTriggerDistanceThreshold)
        {
            return Move;
        }

        // Finds the nearest NavMesh point within 20 units of the target, using the agent's filter.
        if (NavMesh.SamplePosition(target, out NavMeshHit hit, 20f, Agent.GetFilter()))
        {
            if (Vector3.SqrMagnitude(Agent.transform.position - hit.position) > MinimalMoveDistanceThreshold * MinimalMoveDistanceThreshold)
            {
                Destination.Value = hit.position;

                // The target position is recorded only when a destination is written. A nearby or
                // unsampleable target is therefore retried on the next tick.
                m_targetLastPosition = target;
            }
        }

        return Move;
    }
}

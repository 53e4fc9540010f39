/*
 * Drives a NavMeshMovement toward a fixed Destination and turns the movement status into node
 * results. On start it can override the acceleration, and it enables and resumes movement. Each
 * tick, which runs with a zero interval, re-applies the destination and speed. OnStop pauses
 * movement and restores the acceleration. The optional Moving and NotMoving children run while
 * travelling and when the agent is already within DistanceThreshold. When either child finishes,
 * the node re-ticks.
 */
using UnityEngine;

[NodeDescription("MoveTo", "Move to destination at NormalizedSpeed. Failure when Movement is null.  Differentiates between when the object is moving and when it is not. Children can be left unassigned.")]
public class MoveNode : AiNode, IAiNodeDebug
{
    [SerializeReference, Tooltip("Called when the object is moving")] public AiNode Moving;
    [SerializeReference, Tooltip("Called when there is no movement to be done (is within the distance threshhold)")] public AiNode NotMoving;
    [Parameter] public NavMeshMovement Movement;
    [Parameter] public Vector3 Destination;
    [Parameter] public float NormalizedSpeed = 1f;
    [Parameter, Tooltip("The acceleration speed used during this movement. Leave 0 to not change.")] public float AccelerationSpeed = 0;
   
    /// <summary>
    /// Zero disables the early stop, so arrival then depends only on the movement's own status.
    /// </summary>
    [Parameter] public float DistanceThreshold = 0;

    private float m_oldAcceleration;

    public override float TickInterval => 0f;

    public override AiResult OnStart()
    {
        //We don't have the movement script
        if (Movement == null)
        {
            // The boolean false becomes this node's failure result, and nothing is enabled.
            return false;
        }

        //apply the acceleration speed if needed
        if (AccelerationSpeed > 0)
        {
            // The old value is saved only when overriding, and OnStop restores it under the same
            // condition.
            m_oldAcceleration = Movement.AccelerationSpeed;
            Movement.AccelerationSpeed = AccelerationSpeed;
        }

        //Get it moving
        Movement.enabled = true;
        Movement.Continue();

        // Start only reports progress; destination and speed are first applied on the next Tick.
        return AiResult.Progress;
    }

    public override void OnStop()
    {
        //Stop movement
        Movement.Pause();

        //Reset Acceleration
        if (AccelerationSpeed > 0)
        {
            Movement.AccelerationSpeed = m_oldAcceleration;
        }
    }

    public override AiResult Tick()
    {
        // Destination and speed are written on every tick, so parameter changes take effect while
        // the node is running.
        Movement.Destination = Destination;
        Movement.NormalizedSpeed = NormalizedSpeed;

        // Check if distance threshold is not zero and distance to destination is less than the threshold
        if (DistanceThreshold > 0f)
        {
            // This compares squared values to avoid a square root: a threshold of 2 triggers when
            // the squared distance is under 4, that is, within 2 units.
            if ((Movement.transform.position - Movement.Destination).sqrMagnitude < DistanceThreshold * DistanceThreshold)
            {
                //Stop moving so we don't hit the node(Squid bite bug)
                Movement.Destination = Movement.transform.position;
                

                //Move to the not moving node
                if (NotMoving == null)
                {
                    // With no NotMoving child, coming within the threshold counts as arrival.
                    return AiResult.Success;
                }

                return NotMoving;
            }

        }

        //Check the status
        switch (Movement.Status)
        {
            case AgentStatus.NoDestination: return AiResult.Failure;
            // While calculating, moving or stopping, the Moving child runs if it is assigned;
            // otherwise the node keeps reporting progress.
            case AgentStatus.CalculatingPath: return Moving == null ? AiResult.Progress : Moving;
            case AgentStatus.InvalidPath: return AiResult.Failure;
            case AgentStatus.Moving: return Moving == null ? AiResult.Progress : Moving;
            case AgentStatus.Stopping: return Moving == null ? AiResult.Progress : Moving;
            case AgentStatus.ReachedDestination: return AiResult.Success;
            default: return AiResult.Progress;
        }
    }

    public override AiResult OnChildFinished(AiNode node, bool childResult)
    {
        // Just change move state on the next tick
        return Tick();
    }

    //Theoretically won't be compiled into release version
    public void DebugDraw(in AiBrainDebugData data)
    {
        var agent = Movement.Agent;
        data.Output.ConcatFormat("{0}: {1}", Name, Movement.Status.ToString()).AppendLine();
        if (agent != null && agent.enabled && agent.isOnNavMesh)
        {
            // An infinite remaining distance is shown as "-", and finite values are truncated to
            // whole metres.
            string remainingDistance = float.IsInfinity(Movement.Agent.remainingDistance) ? "-" : ((int)Movement.Agent.remainingDistance).ToString();
            float separationFromNextPosition = Vector3.Distance(agent.transform.position, agent.nextPosition);
            string staleString = agent.isPathStale ? " (stale)" : "";
            data.Output.ConcatFormat(" - distance: {0}m, separation {1:0.0}m", remainingDistance, separationFromNextPosition).AppendLine();
            data.Output.ConcatFormat(" - path: {0}{1}", agent.pathStatus.ToString(), staleString).AppendLine();
            data.Output.ConcatFormat(" - on link: {0}", agent.isOnOffMeshLink).AppendLine();
        }
        else
        {
            data.Output.AppendLine(" - not on nav mesh");
        }

        if (Movement.HasDestination)
        {
            data.DrawLine(data.WorldPosition, Movement.Destination, Color.magenta);
        }
    }
}

/*
 * Sends an agent to a random point on a patrol path and keeps its payload deployed there. Each
 * tick picks a point and runs Move toward it. When Move succeeds, the payload is marked deployed
 * and later ticks just report progress. Stopping the node undeploys the payload.
 */
using UnityEngine;
using UnityEngine.AI;

[NodeDescription("PayloadDeploy", "Deploys payload nearby one of the patrol Path points, stays deployed forever. Failure when Payload is null or when Path is null or empty.")]
public class PayloadDeployNode : AiNode
{
    [SerializeReference] public AiNode Move;
    [Parameter] public PayloadBehaviour Payload;
    [Parameter] public PatrolPath Path;
    public AiVariable<Vector3> Destination;

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (childResult && Payload != null)
        {
            // A failed move leaves the payload undeployed, so the re-tick below picks a new random
            // point and tries again.
            Payload.IsDeployed = true;
        }

        return Tick();
    }

    public override AiResult OnStart()
    {
        return Tick();
    }

    public override void OnStop()
    {
        if (Payload != null)
        {
            Payload.IsDeployed = false;
        }
    }

    public override AiResult Tick()
    {
        // Invalid state, stop node
        if (Payload == null || Path == null || Path.Length == 0)
        {
            return AiResult.Failure;
        }

        // Already deployed
        if (Payload.IsDeployed)
        {
            // Once deployed, the node never finishes by itself; only stopping it undeploys the
            // payload.
            return AiResult.Progress;
        }

        // Choose random point
        int point = Random.Range(0, Path.Length);

        // Deploy to target
        Destination.Value = Path[point].position;

        return Move;
    }
}

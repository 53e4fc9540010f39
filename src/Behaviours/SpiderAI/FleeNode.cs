/*
 * Moves the context object away from Target, picking NavMesh points for the Move child. OnStart
 * fails without a Target; otherwise it raises a Flee state event with Target's NetworkIdentity, or
 * null, and ticks. Each tick runs every half second and again when Move finishes. It returns
 * Success once the object is far enough away; otherwise it writes a new point to Destination and
 * returns Move.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

[NodeDescription("Flee", "Run away from target. Failure when target is null.")]
public class FleeNode : AiNode
{
    [SerializeReference] public AiNode Move;
    public AiVariable<Vector3> Destination;
    [Parameter, Tooltip("Distance to gain from target")] public float Distance = 100f;
    [Parameter, Tooltip("How far to look for suitable position")] public float SearchDistance = 25f;
    [Parameter, Tooltip("Flee angle deviation, zero runs directly away")] public float AngleDeviation = 30f;
    [Parameter] public GameObject Target;
    [Parameter] public NavMeshAgent Agent;

    private AiEvent<AiStateEvent> m_stateEvent;

    public override float TickInterval => 0.5f;

    //Retick after child finishes
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return Tick();
    }

    public override AiResult OnStart()
    {
        if (Target == null)
        {
            return AiResult.Failure;
        }

        m_stateEvent.Raise(AiStateEnum.Flee, Target.TryGetComponent<NetworkIdentity>(out var identity) ? identity : null);

        return Tick();
    }

    public override void OnStop()
    {

    }

    public override AiResult Tick()
    {
        if (Target == null)
        {
            return AiResult.Failure;
        }

        var context = (AiThread.Current.Context as Object).AsGameObject();

        if (context == null)
        {
            return AiResult.Failure;
        }

        // Enough distance from object attacking
        var awayFromTarget = context.transform.position - Target.transform.position;
        // Comparing squared lengths skips a square root: with Distance 100, Success needs a
        // sqrMagnitude of at least 10000.
        if (awayFromTarget.sqrMagnitude >= Distance * Distance)
        {
            return AiResult.Success;
        }

        // Force flee direction to be non-vertical
        awayFromTarget.y = 0;

        // Turns the flat away-direction by a random angle about the up axis; an AngleDeviation of
        // 30 gives anywhere from -30 to 30 degrees.
        var rotated = Quaternion.AngleAxis(Random.Range(-AngleDeviation, AngleDeviation), Vector3.up) * awayFromTarget.normalized;
        if (NavMesh.SamplePosition(context.transform.position + (rotated * SearchDistance), out var hit, SearchDistance, Agent.GetFilter()))
        {
            Destination.Value = hit.position;

            return Move;
        }

        // No NavMesh point was found within SearchDistance of the probe, so the next tick tries
        // again with a new random angle.
        return AiResult.Progress;
    }
}

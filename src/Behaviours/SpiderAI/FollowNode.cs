/*
 * Keeps an agent following a target by writing a destination for a child movement node. On start,
 * on each tick every 0.1 seconds, and whenever the Move child finishes, it recomputes the
 * destination from the target's pose and hands control back to Move. It fails as soon as Target is
 * null.
 */
using UnityEngine;

[NodeDescription("Follow", "Follow target with specific offset. Failure when target is null.")]
public class FollowNode : AiNode, IAiNodeDebug
{
    [SerializeReference] public AiNode Move;
    [Parameter] public Vector3 Offset = Vector3.zero;
    [SerializeField] private AiVariable<Vector3> Destination;
    [Parameter] public GameObject Target;

    public override float TickInterval => 0.1f;
    /// <summary>
    /// Offset is in the target's local space, including its rotation and scale: Offset (0,0,-2) on
    /// an unscaled target facing world +X gives a point 2 units behind it along -X.
    /// </summary>
    public Vector3 TargetPosition => Target.transform.position + Target.transform.TransformVector(Offset);

    //Retick after child finishes
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return Tick();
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
        if (Target == null)
        {
            return AiResult.Failure;
        }

        // The destination is refreshed on every tick, so a moving target is tracked without
        // restarting Move.
        Destination.Value = TargetPosition;

        return Move;
    }

    //Theoretically won't be compiled into release version
    void IAiNodeDebug.DebugDraw(in AiBrainDebugData data)
    {
        var builder = data.Output;

        builder.AppendLine(Name);

        string targetName = Target != null ? Target.name : "<null>";
        // Names longer than 15 characters are cut to their first 15 plus an ellipsis so the debug
        // column stays narrow.
        if (targetName.Length > 15)
        {
            targetName = targetName[..15] + "…";
        }
        builder.AppendLine($"  {targetName}");

        builder.AppendLine($"  +{Offset}");
        builder.AppendLine($"  ={Destination.Value}");
    }
}

/*
 * Starts Child and sets TickInterval to Timeout, so Tick ends the node with TimeoutResult, passing
 * the child along. When the child finishes first, its success or failure is mapped to
 * ChildSuccessResult or ChildFailureResult and returned together with that child node.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Limits execution of child node
/// </summary>
[NodeDescription("Timeout", "Limits execution of child node")]
public class AiNodeTimeout : AiNode, IAiNodeDebug
{
    [Parameter, Tooltip("Time limit for child node to finish execution")]
    public float Timeout = 5f;

    [SerializeReference]
    public AiNode Child;

    public AiResultKind TimeoutResult = AiResultKind.Failure;
    public AiResultKind ChildSuccessResult = AiResultKind.Success;
    public AiResultKind ChildFailureResult = AiResultKind.Failure;

    public override float TickInterval => Timeout;

    public override AiResult OnStart()
    {
        if (Child == null)
        {
            // Without a child, the node stays in progress until the Tick that fires at Timeout.
            return AiResult.Progress;
        }

        return Child;
    }

    public override AiResult Tick()
    {
        return new AiResult(TimeoutResult, Child);
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return new AiResult(childResult ? ChildSuccessResult : ChildFailureResult, childNode);
    }

    public override void OnStop()
    {
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return AiResult.None;
    }

    public void DebugDraw(in AiBrainDebugData data)
    {
        // Both times use one decimal; for example, 2.5 seconds elapsed of 5 prints as 2.5 / 5.0s.
        data.Output.ConcatFormat("{0}: {1:0.0} / {2:0.0}s", Name, data.ElapsedTime, Timeout).AppendLine();
    }
}

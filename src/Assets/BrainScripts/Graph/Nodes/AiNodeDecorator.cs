/*
 * Wraps one child. When the child finishes, its boolean outcome is mapped to a configurable result
 * kind. Starting returns the child, events are ignored, and Tick is not supported.
 */
using System;
using UnityEngine;

[NodeDescription("Decorator", "Runs child and modifies it's result")]
public class AiNodeDecorator : AiNode
{
    [SerializeReference] 
    public AiNode Child;
    public AiResultKind ChildSuccessResult = AiResultKind.Success;
    public AiResultKind ChildFailureResult = AiResultKind.Failure;

    public AiNodeDecorator()
    {
    }

    public AiNodeDecorator(AiNode child, AiResultKind childSuccessResult, AiResultKind childFailureResult)
    {
        this.Child = child;
        this.ChildSuccessResult = childSuccessResult;
        this.ChildFailureResult = childFailureResult;
    }

    public override AiResult OnStart()
    {
        return Child;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // Setting ChildSuccessResult to Failure and ChildFailureResult to Success turns a child's
        // success into failure and its failure into success. childNode travels with the result.
        return new AiResult(childResult ? ChildSuccessResult : ChildFailureResult, childNode);
    }

    public override AiResult Tick()
    {
        throw new NotSupportedException("Repeat node does not expect to run " + nameof(Tick));
    }

    public override void OnStop()
    {
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return AiResult.None;
    }
}

/*
 * A leaf node that finishes as soon as it starts, with a configured result. Tick and child
 * callbacks are not supported.
 */
using System;
using UnityEngine;

[NodeDescription("Empty", "Returns result immediatelly when started")]
public class AiNodeEmpty : AiNode
{
    public AiResultKind Result = AiResultKind.Failure;

    public override AiResult OnStart()
    {
        // The default Result is Failure, and the result carries no node.
        return new AiResult(Result, null);
    }

    public override void OnStop()
    {
    }

    public override AiResult Tick()
    {
        throw new System.NotSupportedException();
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        throw new System.NotSupportedException();
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return AiResult.None;
    }
}

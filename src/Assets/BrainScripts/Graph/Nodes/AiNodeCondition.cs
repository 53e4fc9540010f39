/*
 * A branch node that picks one child when it starts, based on a boolean parameter, and passes that
 * child's result through.
 */
using System;
using UnityEngine;

[NodeDescription("Condition", "Runs one of the children based on the value of the parameter")]
public class AiNodeCondition : AiNode
{
    [SerializeReference][Tooltip("Node that runs when the Condition is true")] 
    public AiNode True;
    [SerializeReference][Tooltip("Node that runs when the Condition is false")] 
    public AiNode False;
    [Parameter][Tooltip("When set to true, True child is run. Otherwise, False child is run.")]
    public bool Condition;

    public override AiResult OnStart()
    {
        // Condition is a parameter, so a bound storage can overwrite it before start. The chosen
        // child is returned as the result.
        return Condition ? True : False;
    }

    public override void OnStop()
    {
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return childResult;
    }

    public override AiResult Tick()
    {
        throw new NotSupportedException(nameof(AiNodeCondition) + " does not expect to run " + nameof(Tick));
    }
}

/*
 * Runs children from left to right, starting the next one after each success, and finishes with
 * Failure on the first child that fails; m_index tracks the running child.
 */
using UnityEngine;
using UnityEngine.Serialization;

[NodeDescription("Sequence", "Runs children in order, On child Failure returns Failure. Returns Success when all children succeeded.")]
public class AiNodeSequence : AiNode
{
    [SerializeReference, Tooltip("Child nodes")]
    public AiNode[] Children = EmptyArray<AiNode>.Value;
    private int m_index;

    public override AiResult OnStart()
    {
        if (Children.Length == 0)
            return AiResult.Success;

        m_index = 0;
        return Children[0];
    }

    public override void OnStop()
    {
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if(!childResult)
        {
            return AiResult.Failure;
        }

        // For example, with three children that all succeed, m_index reaches 3 and Success is
        // returned; an empty array succeeds at once in OnStart.
        if (++m_index < Children.Length)
        {
            return Children[m_index];
        }

        return AiResult.Success;
    }

    public override AiResult Tick()
    {
        throw new System.NotSupportedException("Sequence node does not expect to run Tick");
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return AiResult.None;
    }
}

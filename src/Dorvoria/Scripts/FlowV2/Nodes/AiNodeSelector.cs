/*
 * Tries children from left to right, starting the next one each time a child fails, and finishes
 * with Success on the first child that succeeds; m_index tracks the running child.
 */
using UnityEngine;
using UnityEngine.Serialization;

[NodeDescription("Selector", "Runs children in order. On child Success returns Success. Returns Failure when no child succeeded.")]
public class AiNodeSelector : AiNode
{
    [SerializeReference, Tooltip("Child nodes")]
    public AiNode[] Children = EmptyArray<AiNode>.Value;
    private int m_index;

    public override AiResult OnStart()
    {
        if (Children.Length == 0)
            return AiResult.Failure;

        m_index = 0;
        return Children[0];
    }

    public override void OnStop()
    {
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (childResult)
        {
            return AiResult.Success;
        }

        // For example, with three children that all fail, m_index reaches 3 and the selector
        // returns Failure; an empty array fails at once in OnStart.
        if (++m_index < Children.Length)
        {
            return Children[m_index];
        }

        return AiResult.Failure;
    }

    public override AiResult Tick()
    {
        throw new System.NotSupportedException("Selector node does not expect to run Tick");
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return AiResult.None;
    }
}

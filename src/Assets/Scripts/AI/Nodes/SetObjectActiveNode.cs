/*
 * Keeps an object active only while this node runs: it activates Object on start, deactivates it
 * on stop, and passes the child's result through as Success or Failure.
 */
using UnityEngine;

[NodeDescription("SetActive", "Enables an object on start and disables it on stop")]
public class SetObjectActiveNode : AiNode
{
    [SerializeReference]
    public AiNode Child;

    [Parameter]
    public Object Object;

    public override AiResult OnStart()
    {
        Object.SetActive(true);
        return Child;
    }

    public override void OnStop()
    {
        Object.SetActive(false);
    }

    public override AiResult Tick()
    {
        return null;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return childResult ? AiResult.Success : AiResult.Failure;
    }
}

/*
 * Gates Child on whether Behaviour is active and enabled. The check runs at start and again every
 * RefreshInterval seconds. A child's boolean result is mapped onto configurable result kinds, and
 * events are ignored.
 */
using UnityEngine;

[NodeDescription("IsEnabled", "When behaviour is enabled, activates child node, otherwise returns false.")]
public class IsEnabledNode : AiNode
{
    [SerializeReference] public AiNode Child;
    [Parameter] public Behaviour Behaviour;
    [Parameter] public float RefreshInterval = 1f;
    public AiResultKind ChildSuccessResult = AiResultKind.Success;
    public AiResultKind ChildFailureResult = AiResultKind.Failure;
    
    public override float TickInterval => RefreshInterval;

    public override AiResult OnStart()
    {
        if (!Behaviour.isActiveAndEnabled)
        {
            return AiResult.Failure;
        }

        return Child;
    }

    public override void OnStop()
    {

    }

    public override AiResult Tick()
    {
        if (!Behaviour.isActiveAndEnabled)
        {
            return AiResult.Failure;
        }

        return Child;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // With the defaults, child success maps to Success and child failure to Failure; either
        // can be remapped. The child node is passed along with the result.
        return new AiResult(childResult ? ChildSuccessResult : ChildFailureResult, childNode);
    }

    public override AiResult OnEvent(AiEventArgs args) => AiResult.None;
}

/*
 * Leaf node that starts a SpiderSurface transition toward or away from the surface, with the given
 * animation type. It succeeds as soon as the transition is requested, without waiting for it to
 * finish, and fails when Surface is null.
 */
using System;

[NodeDescription("SetSurfaceState", "Start the transition to a given surface state with the given animation type")]
public class SetSurfaceStateNode : AiNode
{
    [Parameter]
    public SpiderSurface Surface;
    [Parameter]
    public SpiderAnimationType AnimationType;
    [Parameter]
    public bool GoToTheSurface;

    public override AiResult OnStart()
    {
        if (Surface != null)
        {
            Surface.TransitionToState(GoToTheSurface, AnimationType);
            return AiResult.Success;
        }

        return AiResult.Failure;
    }

    public override void OnStop()
    {
    }

    public override AiResult Tick()
    {
        return null;
    }

    /// <summary>
    /// The node never returns a child, so this should never be called.
    /// </summary>
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        throw new InvalidOperationException("Leaf node has no children");
    }
}

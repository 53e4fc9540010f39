/// <summary>
/// Raised on a tool's events when the animators of its user were rebuilt (controller switched), so parameters are set again.
/// </summary>
public struct ToolAnimatorResetEvent
{
    public readonly Tool Tool;

    public ToolAnimatorResetEvent(Tool tool)
    {
        Tool = tool;
    }
}

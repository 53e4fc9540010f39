/*
 * Writes Message to the Unity console when started and finishes at once with Success, so its tick,
 * child and event callbacks do nothing and just return null.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Logs message into console and returns Success
/// </summary>
[NodeDescription("Log", "Logs message into console and returns Success")]
public class AiNodeLog : AiNode
{
    [Parameter]
    public string Message = string.Empty;

    public override AiResult OnStart()
    {
        Debug.Log(Message);
        return AiResult.Success;
    }

    public override void OnStop()
    {
    }

    public override AiResult Tick()
    {
        return null;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return null;
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return null;
    }
}

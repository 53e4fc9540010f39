/*
 * Does nothing until its Tick, whose interval equals WaitTime, and then finishes with Success;
 * OnStart returns null rather than a result.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Waits for specified time, then returns Success
/// </summary>
[NodeDescription("Wait", "Waits for specified time, then returns Success")]
public class AiNodeWait : AiNode, IAiNodeDebug
{
    /// <summary>
    /// Shared instance that keeps the default WaitTime of positive infinity.
    /// </summary>
    public static readonly AiNodeWait Infinite = new AiNodeWait();

    [Parameter, Tooltip("Time to wait in seconds")]
    public float WaitTime = float.PositiveInfinity;

    public override float TickInterval => WaitTime;

    public AiNodeWait() : base(true)
    {
    }

    public override AiResult OnStart()
    {
        return null;
    }

    public override void OnStop()
    {
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return null;
    }

    public override AiResult Tick()
    {
        return AiResult.Success;
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        return null;
    }

    public void DebugDraw(in AiBrainDebugData data)
    {
        // Both times are rounded to whole seconds; for example, 2.4 seconds elapsed of 5 prints as
        // 2 / 5s.
        data.Output.ConcatFormat("{0}: {1:0} / {2:0}s", Name, data.ElapsedTime, WaitTime).AppendLine();
    }
}

/*
 * On a worker thread, evaluates the curves of each element in the array that Handle points to,
 * then frees the handle, so each scheduled job owns one handle allocation.
 */
using System.Runtime.InteropServices;
using Unity.Jobs;


public struct IslandTimeHandlerJob : IJob
{
    public float StateNormalizedTime;
    public GCHandle Handle;
    
    public void Execute()
    {
        foreach (var element in (IslandTimelineElement[]) Handle.Target)
        {
            element.CalculateResults(StateNormalizedTime);
        }
        Handle.Free();
    }
}

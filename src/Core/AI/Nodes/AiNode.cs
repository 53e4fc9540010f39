using UnityEngine;

/// <summary>
/// Base class for behaviour tree nodes.
/// </summary>
[System.Serializable]
public abstract class AiNode
{
    public string Name;

    /// <summary>
    /// Indicate node will have a next update on frame +1 and not just random within range.
    /// </summary>
    public readonly bool PreciseFirstTick;

    /// <summary>
    /// Get the child node directly above this node on the stack, or null if there is none.
    /// </summary>
    protected AiNode ActiveChild
    {
        get
        {
            var aiThread = AiThread.Current;
            var top = aiThread.Stack;

            var nodeIndex = aiThread.ProcessingNodeIndex;
            if (top.Count <= nodeIndex + 1)
                return null;

            return top[nodeIndex + 1].Node;
        }
    }

    /// <summary>
    /// Whether the node has an active child - generally, oonly the topmost node will return false. (All others will return true if they have pushed a new child)
    /// </summary>
    protected bool HasChild => AiThread.Current.StackSize > AiThread.Current.ProcessingNodeIndex + 1;

    /// <summary>
    /// Check if this node has child threads - generally you should be using the stack, but a few blocking nodes
    /// may spawn child threads.
    /// </summary>
    protected bool HasChildThreads => AiThread.Current.GetChildren(AiThread.Current.ProcessingNodeIndex).MoveNext();

    /// <summary>
    /// How often [Tick] is called. Defaults to infinity, so the node is never ticked unless this is overridden.
    /// </summary>
    public virtual float TickInterval => float.PositiveInfinity;

    /// <summary>
    /// Called when the node is first started.
    /// </summary>
    public abstract AiResult OnStart();

    /// <summary>
    /// Called when the node is removed from the stack.
    /// </summary>
    public abstract void OnStop();

    /// <summary>
    /// Called when one of the child nodes has finished.
    /// </summary>
    /// <param name="childNode">The child node that has finished. Only use if your node has more than one child!</param>
    /// <param name="childResult">If true the child node was successful, otherwise it failed.</param>
    public virtual AiResult OnChildFinished(AiNode childNode, bool childResult) => throw new System.InvalidOperationException("Leaf node has no children");

    /// <summary>
    /// Called on each tick to do work.
    /// </summary>
    public abstract AiResult Tick();

    /// <summary>
    /// Called when an event has been received.
    /// </summary>
    public virtual AiResult OnEvent(AiEventArgs args) => AiResult.None;

    public AiNode()
    {
        Name = GetType().Name;
    }

    public AiNode(bool preciseFirstTick)
    {
        PreciseFirstTick = preciseFirstTick;
    }

    /// <summary>
    /// Stops any threads running that were created by this node
    /// </summary>
    protected void StopChildThreads()
    {
        var childProcesses = AiThread.Current.Children;
        var nodeIndex = AiThread.Current.ProcessingNodeIndex;
        for (var i = childProcesses.Count - 1; i >= 0; --i)
        {
            var childProcess = childProcesses[i];
            if (childProcess.OwnerNodeIndex == nodeIndex)
            {
                childProcess.Stop();
            }
        }
    }

    public override string ToString() => Name;

}

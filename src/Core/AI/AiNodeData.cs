/// <summary>One slot of the AiStack: the node, its last tick, whether it owns threads, and the slot version.</summary>
public struct AiNodeData
{
    public AiNode Node;
    public float LastTickTime;
    public bool OwnsThreads;
    /// <summary>
    /// Slot version, so a later use of the slot can be told from an earlier one.
    /// </summary>
    public int SlotVersion;
}

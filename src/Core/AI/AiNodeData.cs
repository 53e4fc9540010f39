/// <summary>
/// One slot of the AiStack: the node, when it last ticked, whether it spawned child threads,
/// and the slot version that keeps events from reaching a later node pushed into the same slot.
/// </summary>
public struct AiNodeData
{
    public AiNode Node;
    public float LastTickTime;
    public bool OwnsThreads;
    public int SlotVersion;
}

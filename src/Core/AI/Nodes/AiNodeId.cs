/// <summary>
/// Stack slot index plus that slot's version; Null has index -1.
/// </summary>
public struct AiNodeId
{
    public static readonly AiNodeId Null = new AiNodeId { NodeIndex = -1, SlotVersion = 0 };

    public int SlotVersion;
    public int NodeIndex;

}

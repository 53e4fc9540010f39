/// <summary>
/// Raised on the user's events when it takes or leaves a slot of an <see cref="ActiveUserSlots"/> (null when it left).
/// </summary>
public struct UserAnimationSlotChangedEvent
{
    public ActiveUserSlots ActiveUserSlots;
    public int SlotIndex;
}

/// <summary>
/// Raised on the character's events when a foot touches the ground (animation event OnAnimatorFoot).
/// </summary>
public struct FootstepEvent
{
    public int FootIndex;
}

using UnityEngine;

/// <summary>
/// Raised on the character's events when its skin brought another skeleton: slots and armour rebind to it.
/// </summary>
public struct SkeletonChangedEvent
{
    public Transform Skeleton;
}

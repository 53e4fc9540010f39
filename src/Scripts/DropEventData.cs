using UnityEngine;

/// <summary>An item dropped in a reorder container (<see cref="DragAndDropReorderContainer"/>): the item, the container and the sibling index it was dropped at.</summary>
public struct DropEventData
{
    public Transform Item;
    public Transform TargetContainer;
    public int TargetIndex;
}

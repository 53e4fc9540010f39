using UnityEngine;

/// <summary>
/// A component implemented by a tab in the shared player inventory view.
/// Used as an interface with the inventory controllers to present tabs.
/// </summary>
public abstract class InventoryTabUi : MonoBehaviour
{
    /// <summary>
    /// The kind/enum value of inventory this tab represents.
    /// </summary>
    public abstract InventoryTabKind TabKind { get; }

    /// <summary>
    /// True if this tab should display the content of its inventory
    /// </summary>
    public abstract bool IsAvailable { get; }

    /// <summary>
    /// The number of stored inventory in this tab.
    /// </summary>
    public abstract int InventoryCount { get; }

    /// <summary>
    /// Gets the view abstraction for the inventory at the given index.
    /// Used for automatic pagination reading.
    /// </summary>
    public abstract IInventoryView this[int inventoryIndex] { get; }
}

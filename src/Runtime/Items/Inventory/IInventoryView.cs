/// <summary>Kind of an inventory tab; a context may ask for a preferred tab on each side.</summary>
public enum InventoryTabKind
{
    Character,
    Context,
    Online,
    Drone,
    AllInventory,
    Upgrades,
}

/// <summary>The slots an inventory panel shows, and the inventory they come from.</summary>
public interface IInventoryView
{
    InventoryBase Inventory { get; }
    int SlotCount { get; }
    bool TryGetSlot(int slotIndex, out InventoryItem slot);
}

/*
 * Inventory data with a capacity and slots; Contains returns true at the first slot holding an
 * item with the given asset id, skipping slots without an item.
 */
using UnityEngine;

public class DataInventory : DataComponent
{
    [JsonSkipDefaultValue]
    public int Capacity;
    public DataInventorySlot[] Slots;

    public bool Contains(GUID itemAssetId)
    {
        foreach (DataInventorySlot slot in Slots.OrEmpty())
            if (slot.Item != null && slot.Item.AssetId == itemAssetId)
                return true;
        return false;
    }
}

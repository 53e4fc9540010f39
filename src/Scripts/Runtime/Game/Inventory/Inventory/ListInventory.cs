/*
 * Inventory that appends every added stack as a new list entry, with no merging and no capacity
 * limit. It accepts any amount and throws on any removal.
 */
using System;
using System.Collections.Generic;

public class ListInventory : IInventory
{
    public List<InventoryItem> Items = new List<InventoryItem>();

    int IInventory.Add(UnityEngine.GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        Items.Add(new InventoryItem(item, amount, stats.Clone()));
        return amount;
    }

    int IInventory.GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount)
    {
        int result = 0;
        foreach (var invItem in Items)
        {
            // An entry counts only when its definition matches and the requested stats match the
            // entry's stats.
            if (invItem.Item == item && stats.Matches(invItem.Stats))
            {
                result += invItem.Amount;
                // Stops once the total exceeds maxRequiredAmount, so the result may be more than
                // requested but is not a full count. For example, stacks 4, 4, 4 with a max of 5
                // return 8.
                if (result > maxRequiredAmount)
                {
                    break;
                }
            }
        }
        return result;
    }

    int IInventory.GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
    {
        // Reports exactly the requested space, so callers always see room.
        return maxRequiredSpace;
    }

    int IInventory.Remove(UnityEngine.GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        throw new NotSupportedException();
    }
}

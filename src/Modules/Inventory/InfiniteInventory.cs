/*
 * Inventory that never runs short: Add and Remove report the full amount as done, and GetAmount
 * and GetSpace report 999 whatever the arguments. The shared Instance serves every caller.
 */
using UnityEngine;

public class InfiniteInventory : IInventory
{
    public static readonly InfiniteInventory Instance = new InfiniteInventory();

    public int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        return amount;
    }

    public int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount)
    {
        return 999;
    }

    public int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
    {
        return 999;
    }

    public int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        return amount;
    }
}

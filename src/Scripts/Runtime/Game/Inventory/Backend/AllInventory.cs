/*
 * Acts as an inventory that treats every request as already satisfied, without storing any items.
 * Adds and removes report the full amount and advance the version counter, amount queries echo the
 * requested maximum, free space is always zero, and every transfer validates.
 */
using System;
using UnityEngine;

public class AllInventory : InventoryBase
{
    /// <summary>
    /// Only ever incremented, once per add or remove call, so callers that compare Version can see
    /// that a change was requested.
    /// </summary>
    private int m_version;

    public override int Version
    {
        get { return m_version; }
    }

    public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        m_version++;
        return amount;
    }
    
    public override int GetAmount(ItemDefinition item, 
        PropertySetReader stats, 
        int maxRequiredAmount)
    {
        return maxRequiredAmount; // Assume the inventory contains the queried items
    }
    
    public override int GetAmount(ItemDefinition item, int maxRequiredAmount)
    {
        return maxRequiredAmount; // Assume the inventory contains the queried items
    }

    public override int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
    {
        return 0;
    }
    
    public override bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1)
    {
        m_version++;
        return true;
    }

    public override int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amountToRemove, int hintSlotIndex) 
    {
        m_version++;
        return amountToRemove; 
    }

    public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex) 
    {
        m_version++;
        return amountToRemove; 
    }

    public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user) 
    {
        // The bool is converted implicitly to CooperativeResult, so transfers in either direction
        // are never blocked here.
        return true; 
    }
}

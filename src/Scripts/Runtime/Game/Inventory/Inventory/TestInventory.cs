/*
 * Simple inventory that keeps one total per item definition, ignoring stats and slots, with
 * unlimited space.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestInventory : IInventory
{
    public Dictionary<ItemDefinition, int> Items = new Dictionary<ItemDefinition, int>(16);

    int IInventory.Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amountToAdd, int hintSlotIndex)
    {
        // Negative adds count as zero.
        amountToAdd = Mathf.Max(0, amountToAdd);
        Items[item] = Items.GetValueOrDefault(item) + amountToAdd;
        return amountToAdd;
    }

    int IInventory.GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount)
    {
        return Items.GetValueOrDefault(item);
    }

    int IInventory.GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
    {
        return int.MaxValue;
    }

    int IInventory.Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amountToRemove, int hintSlotIndex)
    {
        int currentAmount = Items.GetValueOrDefault(item);
        // Removal is capped at what is held: holding 5 and removing 8 removes and returns 5 and
        // leaves the key at 0.
        amountToRemove = Mathf.Min(currentAmount, amountToRemove);
        Items[item] = currentAmount - amountToRemove;
        return amountToRemove;
    }
}

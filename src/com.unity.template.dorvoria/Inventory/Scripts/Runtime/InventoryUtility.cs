/*
 * Extension helpers for inventories. They find a compatible slot, merge an entry into a list by
 * amount, and bulk-add another inventory's contents. They also empty a server-side inventory into
 * a newly instantiated loot container, pick a fallback inventory from an online cargo, choose an
 * item's primary stat, and detect changes through a version counter. The helpers share no state
 * and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class InventoryExtensions
{
    /// <summary>
    /// Scans from slot 0 and stops at the first slot compatible with the definition and stats. On
    /// failure, index is left equal to items.Count, not -1.
    /// </summary>
    public static bool TryGetIndex(this InventoryReader items, ItemDefinition item, PropertySetReader stats, out int index)
    {
        index = 0;
        while (index < items.Count)
        {
            if (items[index].IsCompatible(item, stats))
            {
                return true;
            }
            index++;
        }
        return false;
    }

    /// <summary>
    /// Adds item's amount to the first compatible entry and stores the updated entry back at the
    /// same index. When nothing matches, item is appended as a new entry.
    /// </summary>
    public static void AddAmount(this List<InventoryItem> items, InventoryItem item)
    {
        for (int i = 0; i < items.Count; i++)
        {
            InventoryItem tmp = items[i];
            if (tmp.IsCompatible(item))
            {
                tmp.Amount += item.Amount;
                items[i] = tmp;
                return;
            }
        }
        items.Add(item);
    }

    public static void ForceAdd(this Inventory inventory, InventoryReader items)
    {
        foreach (InventoryItem item in items)
        {
            inventory.ForceAdd(item.Item, item.Amount, item.Stats);
        }
    }

    /// <summary>
    /// Does nothing off the server or when the inventory has no slots. The loot takes the
    /// inventory's capacity and is unlocked while all items are moved in. It is locked again before
    /// it is spawned on the network.
    /// </summary>
    public static void Drop(this Inventory inventory, LootInventory lootPrefab, QTransform transform)
    {
        if (UnityEngine.Networking.NetworkServer.active && (inventory.SlotCount > 0))
        {
            LootInventory loot = UnityEngine.Object.Instantiate(lootPrefab, transform.Position, transform.Orientation);
            loot.IsLocked = false;
            loot.SetCapacity(inventory.Capacity);
            inventory.MoveAllItems(loot);
            loot.IsLocked = true;
            UnityEngine.Networking.NetworkServer.Spawn(loot.gameObject);
        }
    }

    // Network inventory

    public static bool TryGetFallbackInventory(this OnlineCargo online, out Inventory result)
    {
        // Prefers a registered inventory whose object has a Wagon component, and otherwise takes
        // the first registered one. With none registered, it takes the first inventory of the
        // Cargo on the same object that casts to Inventory. Null input or no match gives false and
        // a default result.
        if (online != null)
        {
            if (online.Inventories.Count > 0)
            {
                foreach (Inventory inventory in online.Inventories)
                {
                    if (inventory.TryGetComponent(out Wagon _))
                    {
                        result = inventory;
                        return true;
                    }
                }
                result = online.Inventories[0];
                return true;
            }
            else if (online.TryGetComponent(out Cargo cargo))
            {
                foreach (InventoryBase inventory in cargo.Inventories)
                {
                    if (inventory.TryCast(out result))
                    {
                        return true;
                    }
                }
            }
        }
        result = default;
        return false;
    }

    // Item utility

    public static PropertyItem GetPrimaryStat(this InventoryItem item)
    {
        // Picks the highest-priority primary ItemStat, checking the item's own stats before its
        // definition's. Only a strictly higher priority replaces the current pick, so a tie keeps
        // the instance stat. The definition's entry for the already chosen property is skipped.
        // With no primary stat, default is returned.
        PropertyItem result = default;
        float priority = float.MinValue;
        foreach (PropertyItem prop in item.Stats.Items)
        {
            if (prop.Property.TryCast(out ItemStat stat) && stat.IsPrimary && (stat.Priority > priority))
            {
                result = prop;
                priority = stat.Priority;
            }
        }
        foreach (PropertyItem prop in item.Item.Stats.Items)
        {
            if (prop.Property.TryCast(out ItemStat stat) && stat.IsPrimary && ((Property)stat != result.Property) && (stat.Priority > priority))
            {
                result = prop;
                priority = stat.Priority;
            }
        }
        return result;
    }

    public static bool ContainsAny<T>(this Inventory inventory, ArrayReader<ItemDefinition> items)
    {
        foreach (ItemDefinition item in items)
        {
            if (inventory.GetAmount(item, 1) > 0)
            {
                return true;
            }
        }
        return false;
    }

    public static bool ContainsAny(this InventoryBase inventory, ArrayReader<ItemDefinition> items)
    {
        foreach (ItemDefinition item in items)
        {
            if (inventory.Contains(item, 1))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Example: lastChangeVersion 3 and Version 4 returns true and stores 4. The next call then
    /// returns false until the version moves again.
    /// </summary>
    public static bool HasChanged(this InventoryBase inventory, ref int lastChangeVersion)
    {
        int version = inventory.Version;
        if (lastChangeVersion != version)
        {
            lastChangeVersion = version;
            return true;
        }
        return false;
    }
}

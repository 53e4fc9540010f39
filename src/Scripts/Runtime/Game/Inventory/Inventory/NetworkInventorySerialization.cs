/*
 * Network format for inventory slots, bare item amounts and property sets, as extension methods on
 * NetworkWriter and NetworkReader. Items travel as entries of the NetworkResources item table.
 * Each Serialize must be paired with its own Deserialize, because the slot format packs a stats
 * flag into the amount and the item-amount format does not.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static class NetworkInventorySerialization
{
    public static void SerializeSlots(this NetworkWriter writer, InventoryReader inventory, int slotCount)
    {
        for (int i = 0; i < slotCount; i++)
        {
            writer.SerializeSlot(inventory[i]);
        }
    }

    public static void DeserializeSlots(this NetworkReader reader, int slotCount, Inventory inventory, PropertySet temporarySet)
    {
        // The same temporarySet is cleared and refilled for every slot, and each deserialized
        // slot's Stats refers to it.
        for (int i = 0; i < slotCount; i++)
        {
            InventoryItem slot = reader.DeserializeSlot(temporarySet);
            inventory.SetSlot(i, slot);
        }
    }

    public static void SerializeSlot(this NetworkWriter writer, InventoryItem slot)
    {
        writer.SerializeSlot(slot.Item, slot.Amount, slot.Stats.Items, 0, slot.Stats.Items.Count);
    }

    /// <summary>
    /// The struct constraint on T lets a stats list be passed without boxing, and firstStatIndex
    /// and statCount select a slice of it.
    /// </summary>
    public static void SerializeSlot<T>(this NetworkWriter writer, ItemDefinition item, int amount, T stats, int firstStatIndex, int statCount) where T : struct, IReadOnlyList<PropertyItem>
    {
        // The amount and a has-stats flag share one packed integer. An empty slot writes only this
        // header, with no item or stats.
        writer.WritePackedUInt32(Utils.PackFlag((uint) amount, statCount > 0));
        if (amount > 0)
        {
            RuntimeAssetCache<NetworkResources>.Instance.Items.Serialize(writer, item);
            if (statCount > 0) writer.SerializePropertySet(stats, firstStatIndex, statCount);
        }
    }

    public static InventoryItem DeserializeSlot(this NetworkReader reader, PropertySet propertySet)
    {
        InventoryItem result = InventoryItem.Null;
        
        (uint amount, bool hasStats) = Utils.UnpackFlag(reader.ReadPackedUInt32());
        // An amount of zero yields InventoryItem.Null, matching a writer that sent nothing more
        // for an empty slot.
        if (amount > 0)
        {
            result.Amount = (int) amount;
            result.Item = RuntimeAssetCache<NetworkResources>.Instance.Items.Deserialize(reader);
            result.Stats = hasStats ? reader.DeserializePropertySet(propertySet) : null;
        }
        
        return result;
    }

    public static void SerializeItemAmount(this NetworkWriter writer, ItemDefinition item, int amount)
    {
        // There is no flag bit here, so this must be read by DeserializeItemAmount, not
        // DeserializeSlot.
        writer.WritePackedUInt32((uint) amount);
        if (amount > 0)
        {
            RuntimeAssetCache<NetworkResources>.Instance.Items.Serialize(writer, item);
            // Not serializing stats - relevant for loot only
        }
    }

    public static InventoryItem DeserializeItemAmount(this NetworkReader reader)
    {
        InventoryItem result = InventoryItem.Null;
        uint amount = reader.ReadPackedUInt32();
        if (amount > 0)
        {
            result.Amount = (int) amount;
            result.Item = RuntimeAssetCache<NetworkResources>.Instance.Items.Deserialize(reader);
            // Not deserializing stats - relevant for loot only
        }
        return result;
    }
    
    public static void SerializePropertySet(this NetworkWriter writer, PropertySetReader propertySet)
    {
        SerializePropertySet(writer, propertySet.Items, 0, propertySet.Items.Count);
    }
    
    public static void SerializePropertySet<T>(this NetworkWriter writer, T stats, int firstStatIndex, int statCount) where T : struct, IReadOnlyList<PropertyItem>
    {
        // The count goes first so the reader knows how many items follow.
        writer.WritePackedUInt32((uint) statCount);
        for (int i = 0; i < statCount; i++)
        {
            writer.SerializePropertyItem(stats[firstStatIndex + i]);
        }
    }

    public static PropertySet DeserializePropertySet(this NetworkReader reader, PropertySet result)
    {
        // Clearing first keeps entries from a previous use of the set out of this result.
        result.Clear();

        uint statCount = reader.ReadPackedUInt32();
        for (int i = 0; i < statCount; i++)
        {
            PropertyItem item = reader.DeserializePropertyItem();
            // Entries whose property is null are still read from the stream but left out of the
            // set, so the set can hold fewer entries than the count.
            if (item.Property != null)
            {
                result.Set(item);
            }
        }
        return result;
    }
}

/*
 * Lets an item display panel act as an inventory and keeps its shown items in step over the
 * network. Each display is a slot holding one unit of its shown item, so adds and removes fill or
 * clear displays. The sync writes the slot count and then every shown item, and the receiver puts
 * them back by index.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>An inventory that only shows items, with no storage behind it (e.g. display panels): transfers into it create items.</summary>
public interface IInventoryVirtual { }

/// <summary>The displays of an <see cref="ItemDisplayPanel"/> as inventory slots: putting an item in shows it, taking it out clears the display.</summary>
public class ItemDisplayPanelInventory : InventorySlotsBase, IInventoryVirtual
{
    [NotNull, SerializeField] private ItemDisplayPanel m_panel;

    public ItemDisplayPanel Panel => m_panel;
    public override int Version => m_panel.Version;
    public override int Capacity => m_panel.SlotCount;
    public override int UsedSlotCount => m_panel.SlotCount - m_panel.EmptySlotCount;

    private void Reset()
    {
        TryGetComponent(out m_panel);
    }

    /// <summary>
    /// A shown item counts as one unit with default stats. Out-of-range indexes give false.
    /// </summary>
    public override bool TryGetSlot(int slotIndex, out InventoryItem slot)
    {
        var item = slotIndex >= 0 && slotIndex < m_panel.SlotCount ? m_panel[slotIndex] : null;
        slot = item != null ? new InventoryItem(item, 1) : default;
        return item != null;
    }

    public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
    {
        // Accepts transfers by this object itself or by a user listed in its ActiveUsers
        // component.
        return user == gameObject || (gameObject.TryGetComponentSafe<ActiveUsers>(out var activeUsers) && activeUsers.Contains(user));
    }

    public override int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount) => GetAmount(item, maxRequiredAmount);

    /// <summary>
    /// Counts the displays showing this item, one each, capped at maxRequiredAmount. Stats play no
    /// part.
    /// </summary>
    public override int GetAmount(ItemDefinition item, int maxRequiredAmount)
    {
        int result = 0;
        foreach (var shown in m_panel.Items)
        {
            if (shown == item && shown != null)
                result++;
        }
        return Mathf.Min(result, maxRequiredAmount);
    }

    public override int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
    {
        // Space is the number of empty displays, capped, and zero for a null item or for one the
        // panel's filter excludes.
        return item != null && (m_panel.Filter == null || m_panel.Filter.Includes(item)) ? Mathf.Min(m_panel.EmptySlotCount, maxRequiredSpace) : 0;
    }

    /// <summary>Shows the item on the hinted display (replacing what it shows), else on an empty one.</summary>
    public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        if (amount <= 0 || item == null || (m_panel.Filter != null && !m_panel.Filter.Includes(item)))
            return 0;
        // An in-range hint is used even if that display is taken, replacing its item. Otherwise
        // the first empty display is used, and a full panel adds nothing.
        int slot = hintSlotIndex >= 0 && hintSlotIndex < m_panel.SlotCount ? hintSlotIndex : System.Array.IndexOf(m_panel.Items.ToArray(), null);
        if (slot < 0)
            return 0;
        m_panel[slot] = item;
        // Fills one display whatever the amount.
        return 1;
    }

    public override int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amountToRemove, int hintSlotIndex)
    {
        return Remove(context, item, amountToRemove, hintSlotIndex);
    }

    public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex)
    {
        int removed = 0;
        for (int i = 0; i < m_panel.SlotCount && removed < amountToRemove; i++)
        {
            // Starts at the hint and wraps around: with 4 slots and hint 2, the order is 2, 3, 0,
            // 1.
            int slot = (hintSlotIndex + i) % m_panel.SlotCount;
            if (item != null && m_panel[slot] == item)
            {
                m_panel[slot] = null;
                removed++;
            }
        }
        return removed;
    }

    public override bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1)
    {
        int needed = 0;
        foreach (var item in items)
        {
            // With a limit of 1, this fails for filtered-out items and for a full panel.
            if (GetSpace(item.Item, item.Stats, 1) <= 0)
                return false;
            if (item.Amount * amountMultiplier > 0)
                needed++;
        }
        // Each entry with a positive scaled amount needs its own display, so two such entries with
        // one empty display fail before anything is added. The -1 hint then makes each Add take
        // the first empty display.
        if (needed > m_panel.EmptySlotCount)
            return false;
        foreach (var item in items)
            Add(context, item.Item, item.Stats, item.Amount * amountMultiplier, -1);
        return true;
    }
}

/// <summary>Synchronizes the items an <see cref="ItemDisplayPanel"/> shows to the clients.</summary>
public class ItemDisplayPanelSync : NetworkStateComponent
{
    [NotNull, SerializeField] private ItemDisplayPanel m_panel;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_panel);
    }

    protected override int GetVersion() => m_panel.Version;

    protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition) => 1f;

    protected override bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData)
    {
        // Refuses to write when the space is below 4 plus 17 per slot, for example 55 for 3 slots.
        if (availableSpace < 4 + m_panel.SlotCount * 17)
            return false;
        writer.WritePackedUInt32((uint)m_panel.SlotCount);
        foreach (var item in m_panel.Items)
            writer.SerializeDefinition(item);
        return true;
    }

    protected override void Deserialize(NetworkReader reader)
    {
        // Reads every sent definition, even past the local slot count, to keep the reader in step.
        // Displays past the sent count keep their items.
        int count = (int)reader.ReadPackedUInt32();
        for (int i = 0; i < count; i++)
        {
            var item = (ItemDefinition)reader.DeserializeDefinition();
            if (i < m_panel.SlotCount)
                m_panel[i] = item;
        }
    }
}

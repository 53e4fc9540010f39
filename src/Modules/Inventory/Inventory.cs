/*
 * Slot-based item container over an InventoryItemCollection, whose content changes increment
 * m_version, exposed as Version. Capacity is the configured slot count times a dev-settings
 * multiplier, capped at MaxCapacity, and SlotCount can be below it. Adding tops up compatible
 * stacks and fills free slots starting at a hint slot, then wraps to the start; removal scans the
 * same way. Batch add and remove check the whole list before applying any of it. Save and Load
 * persist the slots, and the capacity only for dynamic-capacity subclasses; PostLoad drops slots
 * beyond Capacity.
 */
using UnityEngine;

public class Inventory : InventorySlotsBase, IPersistentBehaviour<DataInventory>, IStatsProvider, IPersistentBehaviourPostLoad
{
    /// <summary>
    /// Hard slot limit: caps Capacity and RawCapacity, bounds the editor value, and is ForceAdd's
    /// slot limit.
    /// </summary>
    public const int MaxCapacity = 128;
    
    /// <summary>
    /// Slot count before the dev multiplier. With 16 and a multiplier of 4, Capacity is 64; with a
    /// multiplier of 10, the 160 is capped to 128.
    /// </summary>
    [SerializeField] private int m_capacity = 16;
    [SerializeField, Options(OptionFlags.Sort)] private InventoryItemCollection m_items = new InventoryItemCollection();
    /// <summary>
    /// Not saved, so it only shows whether contents changed between two reads.
    /// </summary>
    private int m_version;

    public override int Version => m_version;
    public sealed override int Capacity => Mathf.Min(MaxCapacity, m_capacity * DevSettings.Instance.InventorySizeMultiplier);
    public int RawCapacity => Mathf.Min(MaxCapacity, m_capacity);

    public int SlotCount => m_items.SlotCount;
    public sealed override int UsedSlotCount => m_items.UsedSlotCount;
    /// <summary>
    /// Counts unused Capacity slots, including unallocated ones past SlotCount, clamped at 0 for
    /// when used slots exceed a lowered Capacity.
    /// </summary>
    public int EmptySlotCount => Mathf.Max(0, Capacity - m_items.UsedSlotCount);
    public float SlotUsage => (float)UsedSlotCount / Capacity;
    /// <summary>
    /// Item of the lowest-index slot TryGetSlot reports, or null; the UsedSlotCount check skips the
    /// scan when nothing is stored.
    /// </summary>
    public ItemDefinition FirstItem
    {
        get
        {
            if (UsedSlotCount == 0)
                return null;

            for (int i = 0; i < SlotCount; i++)
            {
                if (TryGetSlot(i, out var slot))
                    return slot.Item;
            }

            return null;
        }
    }

    public Sprite FirstItemSprite
    {
        get
        {
            var firstItem = FirstItem;
            return firstItem != null ? firstItem.GetIcon() : null;
        }
    }

    public InventoryReader Slots => m_items.Slots;

    /// <summary>
    /// Subclasses return true to have m_capacity written by Save and restored by Load; otherwise
    /// Save writes 0.
    /// </summary>
    public virtual bool HasDynamicCapacity => false;

    private void OnValidate()
    {
        m_capacity = Mathf.Min(m_capacity, MaxCapacity);
    }

    public PropertyValue GetStat(int slotIndex, ItemStat stat)
    {
        if (TryGetStat(slotIndex, stat, out var value))
            return value;

        return PropertyValue.Null;
    }

    public bool TryGetStat(int slotIndex, ItemStat stat, out PropertyValue value)
    {
        if (TryGetSlot(slotIndex, out var slot))
        {
            // Stats on the slot win, and the definition's Stats are consulted only when the slot
            // lacks the stat and the definition has a set.
            if (slot.Stats.TryGet(stat, out value) || slot.Item.Stats != null && slot.Item.Stats.TryGet(stat, out value))
                return true;
        }
        
        value = default;
        return false;
    }

    public InventoryItem GetSlot(int index)
    {
        if (TryGetSlot(index, out var slot))
            return slot;

        return default;
    }

    public sealed override bool TryGetSlot(int index, out InventoryItem slot)
    {
        return m_items.TryGetSlot(index, out slot);
    }

    public void SetSlot(int slotIndex, InventoryItem slot)
    {
        // An item with a positive amount overwrites the slot. Anything else clears it, and an
        // index past SlotCount is ignored without a version change.
        if (slot.Item != null && slot.Amount > 0)
        {
            m_items.SetItem(slotIndex, slot.Item, slot.Amount, slot.Stats);
            m_version++;
            return;
        }

        if (slotIndex < m_items.SlotCount)
        {
            m_items.RemoveItem(slotIndex);
            m_version++;
        }
    }
    
    public override int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount = int.MaxValue)
    {
        return m_items.GetAmount(item, stats, maxRequiredAmount);
    }

    public override int GetAmount(ItemDefinition item, int maxRequiredAmount = int.MaxValue)
    {
        return m_items.GetAmount(item, maxRequiredAmount);
    }

    public int GetAmount(InventoryItem item, int maxRequiredAmount = int.MaxValue)
    {
        return GetAmount(item.Item, item.Stats, maxRequiredAmount);
    }

    public override int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace = int.MaxValue)
    {
        return GetSpace(item, stats, 0, EmptySlotCount, maxRequiredSpace);
    }

    /// <summary>
    /// Every empty slot gives a full MaxStack, then compatible stacks from firstStackSlot on add
    /// what they lack, until maxRequiredSpace is reached. With MaxStack 20, two empty slots and a
    /// compatible stack of 15, the result is 40 + 5 = 45, clamped to maxRequiredSpace.
    /// Filter-rejected items get 0.
    /// </summary>
    public int GetSpace(ItemDefinition item, PropertySetReader stats, int firstStackSlot, int emptySlotCount, int maxRequiredSpace)
    {
        if (!TestInsertFilters(item, stats))
        {
            return 0;
        }
        
        int result = emptySlotCount * item.MaxStack;

        // firstStackSlot doubles as the search cursor, and the increment below resumes after the
        // slot just counted, so each stack counts once.
        while (result < maxRequiredSpace && TryFindSlot(item, stats, firstStackSlot, out firstStackSlot))
        {
            int slotSpace = Mathf.Max(item.MaxStack - Slots[firstStackSlot].Amount, 0);
            result += slotSpace;
            firstStackSlot++;
        }
        
        return Mathf.Min(result, maxRequiredSpace);
    }

    /// <summary>
    /// Fails if any item fails the filters and succeeds if the list fits in empty slots alone.
    /// Otherwise, each item's leftover after topping up existing stacks is charged against one
    /// shared pool of empty slots.
    /// </summary>
    public bool CanAdd(InventoryUniqueList items, int itemMultiplier = 1)
    {
        foreach (var slot in items)
        {
            if (!TestInsertFilters(slot.Item, slot.Stats))
            {
                return false;
            }
        }
        
        if (CanAddIntoEmptySlots(items, itemMultiplier))
        {
            return true;
        }
        
        int emptySlotCount = EmptySlotCount;
        foreach (var item in items)
        {
            emptySlotCount -= GetRequiredEmptySlotCount(item.Item, item.Amount * itemMultiplier, item.Stats);
            if (emptySlotCount < 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Counts the empty slots still needed after filling compatible partial stacks: 0 for a null
    /// item or non-positive amount, and one per unit for non-stacking items. With MaxStack 10,
    /// amount 25 and a compatible slot holding 7, 3 go there and the remaining 22 need ceil(22 /
    /// 10) = 3 slots.
    /// </summary>
    public int GetRequiredEmptySlotCount(ItemDefinition item, int amount, PropertySetReader stats)
    {
        if (amount <= 0 || item == null)
            return 0;

        if (item.MaxStack <= 1)
            return amount;

        for (var i = 0; i < m_items.SlotCount; i++)
        {
            var slotItem = m_items.Slots[i];
            if (slotItem.IsCompatible(item, stats) && slotItem.Amount < slotItem.Item.MaxStack)
            {
                amount -= Mathf.Max(0, slotItem.Item.MaxStack - slotItem.Amount);
                if (amount <= 0)
                    return 0;
            }
        }

        return amount.DivByCeil(item.MaxStack);
    }
    
    /// <summary>
    /// Ignores existing stacks. Each entry needs at least one empty slot, and ceil(amount ×
    /// multiplier / MaxStack) slots in total; amount 5, multiplier 3 and MaxStack 4 need 4 slots.
    /// </summary>
    private bool CanAddIntoEmptySlots(InventoryUniqueList items, int itemMultiplier = 1)
    {
        int emptySlotCount = EmptySlotCount;
        if (emptySlotCount < items.Count)
        {
            return false;
        }
        foreach (var item in items)
        {
            emptySlotCount -= (item.Amount * itemMultiplier).DivByCeil(item.Item.MaxStack);
            if (emptySlotCount < 0)
            {
                return false;
            }
        }
        return true;
    }

    public bool AddBatch(InventoryUniqueList items, int amountMultiplier = 1)
    {
        // CanAdd runs first, so the list is added entirely or not at all.
        if (CanAdd(items, amountMultiplier))
        {
            foreach (var it in items)
            {
                int amount = it.Amount * amountMultiplier;
                int maxStack = it.Item.MaxStack;
                // Stackable items first top up slots 0 to SlotCount, and that amount is
                // subtracted; the rest is placed up to Capacity by the call with the trailing true
                // flag.
                if (maxStack > 1)
                {
                    amount -= m_items.AddItems(it.Item, amount, it.Stats, maxStack, 0, SlotCount);
                }
                m_items.AddItems(it.Item, amount, it.Stats, maxStack, 0, Capacity, true);
            }
            m_version++;
            return true;
        }
        return false;
    }
    
    public bool RemoveBatch(InventoryUniqueList items)
    {
        // Nothing is removed unless Contains reports the whole list present.
        if (Contains(items))
        {
            foreach (var it in items)
            {
                Remove(it.Item, it.Stats, it.Amount);
            }
            return true;
        }
        return false;
    }

    public override bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1)
    {
        return AddBatch(items, amountMultiplier);
    }

    public override bool RemoveBatch(GameObject context, InventoryUniqueList items)
    {
        return RemoveBatch(items);
    }

    public bool CanAdd(ItemDefinition item, int amount, PropertySetReader stats)
    {
        if (!TestInsertFilters(item, stats))
        {
            return false;
        }

        // Each empty slot absorbs a full MaxStack. With MaxStack 10, one empty slot and amount 14,
        // the 4 left must fit into existing stacks.
        amount -= EmptySlotCount * item.MaxStack;
        if (amount <= 0)
        {
            return true;
        }
        // Non-stacking items cannot join an occupied slot, so without an empty slot there is no
        // room.
        if (EmptySlotCount == 0 && item.MaxStack <= 1)
        {
            return false;
        }

        for (int i = 0; i < m_items.SlotCount; i++)
        {
            var slot = m_items.Slots[i];
            if (slot.Amount < item.MaxStack && slot.IsCompatible(item, stats))
            {
                amount -= Mathf.Max(0, item.MaxStack - slot.Amount);
                if (amount <= 0)
                    return true;
            }
        }
        return false;
    }

    public bool TryFindSlot(ItemDefinition item, int firstSlot, out int resultSlot)
    {
        return m_items.TryFindSlot(item, firstSlot, out resultSlot);
    }

    public bool TryFindSlot(ItemDefinition item, PropertySetReader stats, int firstSlot, out int resultSlot)
    {
        return m_items.TryFindSlot(item, stats, firstSlot, out resultSlot);
    }

    /// <summary>
    /// Returns the first empty allocated slot at or after startIndex. Failing that, it returns
    /// SlotCount itself while below Capacity, so 5 full slots with Capacity 16 give 5.
    /// </summary>
    public bool TryFindEmptySlot(int startIndex, out int resultSlot)
    {
        resultSlot = startIndex;
        while (resultSlot < m_items.SlotCount)
        {
            if (m_items.IsEmpty(resultSlot))
                return true;
            ++resultSlot;
        }

        if (m_items.SlotCount < Capacity)
        {
            resultSlot = m_items.SlotCount;
            return true;
        }

        return false;
    }

    public virtual bool TestInsertFilters(ItemDefinition item, PropertySetReader stats) => true;

    public override void Restack()
    {
        base.Restack();
        m_items.Sort(InventoryItemComparer.Instance);
    }
    
    public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
    {
        // Allowed for the inventory's own object or a user in its ActiveUsers; the bool converts
        // to CooperativeResult Part or None.
        return user == gameObject || (gameObject.TryGetComponentSafe<ActiveUsers>(out var activeUsers) && activeUsers.Contains(user));
    }

    public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        return Add(item, stats, amount, hintSlotIndex);
    }

    public override int Remove(
        GameObject context,
        ItemDefinition item,
        PropertySetReader stats,
        int amount,
        int hintSlotIndex)
    {
        return Remove(item, stats, amount, hintSlotIndex);
    }

    public override int Remove(GameObject context, ItemDefinition item, int amount, int hintSlotIndex)
    {
        return Remove(item, amount, hintSlotIndex);
    }

    public bool AddBatch(InventoryItem item, int hintSlotIndex = 0)
    {
        return AddBatch(item.Item, item.Amount, item.Stats, hintSlotIndex);
    }

    public bool AddBatch(ItemDefinition item, int amount, PropertySetReader stats, int hintSlotIndex = 0)
    {
        if (CanAdd(item, amount, stats))
        {
            Add(item, stats, amount, hintSlotIndex);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drains compatible slots from the hint to the end, then wraps to the slots before it, until
    /// the request is met. The hint is clamped to SlotCount, so a hint past the end makes the
    /// second pass cover every slot. Returns the amount actually removed.
    /// </summary>
    public int Remove(ItemDefinition item, PropertySetReader stats, int amountToRemove, int hintSlotIndex = 0)
    {
        int amountRemoved = 0;
        hintSlotIndex = Mathf.Min(hintSlotIndex, m_items.SlotCount);

        for (int i = hintSlotIndex; i < m_items.SlotCount && amountRemoved < amountToRemove; i++)
        {
            if (m_items.Slots[i].IsCompatible(item, stats))
            {
                amountRemoved += Remove(i, amountToRemove - amountRemoved);
            }
        }

        for (int i = 0; i < hintSlotIndex && amountRemoved < amountToRemove; i++)
        {
            if (m_items.Slots[i].IsCompatible(item, stats))
            {
                amountRemoved += Remove(i, amountToRemove - amountRemoved);
            }
        }

        if (amountRemoved > 0)
        {
            m_version++;
        }
        
        return amountRemoved;
    }
    
    /// <summary>
    /// Same order as the stats overload, but matches by item reference only, whatever the stats.
    /// </summary>
    public int Remove(ItemDefinition item, int amountToRemove, int hintSlotIndex = 0)
    {
        int amountRemoved = 0;
        hintSlotIndex = Mathf.Min(hintSlotIndex, m_items.SlotCount);
        
        for (int i = hintSlotIndex; i < m_items.SlotCount && amountRemoved < amountToRemove; i++)
        {
            if (m_items.Slots[i].Item == item)
            {
                amountRemoved += Remove(i, amountToRemove - amountRemoved);
            }
        }
        
        for (int i = 0; i < hintSlotIndex && amountRemoved < amountToRemove; i++)
        {
            if (m_items.Slots[i].Item == item)
            {
                amountRemoved += Remove(i, amountToRemove - amountRemoved);
            }
        }
        
        if (amountRemoved > 0)
        {
            m_version++;
        }
        
        return amountRemoved;
    }

    /// <summary>
    /// Pushes each slot into target as far as it accepts, and returns true only when this inventory
    /// ends up empty.
    /// </summary>
    public bool MoveAllItems(Inventory target)
    {
        for (int i = 0; i < SlotCount; i++)
        {
            MoveTo(i, int.MaxValue, target);
        }
        return UsedSlotCount == 0;
    }

    public bool MoveAllItems(GameObject context, InventoryBase target)
    {
        for (int i = 0; i < SlotCount; i++)
        {
            MoveTo(context, i, int.MaxValue, target);
        }
        return UsedSlotCount == 0;
    }

    /// <summary>
    /// Bypasses the insert filters and the stack limit, and fills slots up to MaxCapacity instead
    /// of Capacity, so one slot can take the whole amount.
    /// </summary>
    public void ForceAdd(ItemDefinition item, int amount, PropertySetReader stats)
    {
        if (m_items.AddItems(item, amount, stats, int.MaxValue, 0, MaxCapacity, true) > 0)
        {
            m_version++;
        }
    }

    public void MoveTo(int sourceIndex, int targetIndex, int amount)
    {
        MoveItemsImpl(sourceIndex, targetIndex, amount);
    }

    /// <summary>
    /// Offers min(amount, slot amount) and takes from the source only what target reports inserted.
    /// A slot of 30 offered into a target taking 12 keeps 18.
    /// </summary>
    public int MoveTo(int sourceIndex, int amount, Inventory target)
    {
        if (TryGetSlot(sourceIndex, out var slot))
        {
            int inserted = target.Add(slot.Item, slot.Stats, Mathf.Min(amount, slot.Amount));
            if (inserted > 0)
            {
                m_items.SetAmount(sourceIndex, slot.Amount - inserted);
                m_version++;
                return inserted;
            }
        }
        
        return 0;
    }

    public int MoveTo(GameObject context, int sourceIndex, int amount, InventoryBase target)
    {
        if (TryGetSlot(sourceIndex, out var slot))
        {
            int inserted = target.Add(context, slot.Item, slot.Stats, Mathf.Min(amount, slot.Amount));
            if (inserted > 0)
            {
                m_items.SetAmount(sourceIndex, slot.Amount - inserted);
                m_version++;
                return inserted;
            }
        }

        return 0;
    }

    public int Add(ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex = 0)
    {
        if (!TestInsertFilters(item, stats))
        {
            return 0;
        }
        
        return AddImpl(item, amount, stats, hintSlotIndex);
    }

    /// <summary>
    /// Adds over slots 0 to Capacity without the trailing true flag that AddImpl passes.
    /// </summary>
    public int AddIntoStacks(ItemDefinition item, PropertySetReader stats, int amount)
    {
        if (!TestInsertFilters(item, stats))
        {
            return 0;
        }
        
        int inserted = m_items.AddItems(item, amount, stats, item.MaxStack, 0, Capacity);
        if (inserted > 0)
        {
            m_version++;
        }

        return inserted;
    }

    public void Remove(int slotIndex)
    {
        if (m_items.RemoveItem(slotIndex))
        {
            m_version++;
        }
    }

    /// <summary>
    /// Clamps the request to the slot's content, so asking 8 from a slot of 5 removes and returns
    /// 5. Non-positive requests or a missing slot return 0.
    /// </summary>
    public int Remove(int slotIndex, int amountToRemove)
    {
        if (amountToRemove > 0 && m_items.TryGetSlot(slotIndex, out var slot))
        {
            amountToRemove = Mathf.Min(slot.Amount, amountToRemove);
            int newAmount = slot.Amount - amountToRemove;
            m_items.SetAmount(slotIndex, newAmount);
            m_version++;
            return amountToRemove;
        }
        return 0;
    }

    public void Clear()
    {
        m_items.Clear();
        m_version++;
    }

    /// <summary>
    /// Not clamped here; reading Capacity still caps it, and items beyond a reduced capacity stay
    /// until PostLoad.
    /// </summary>
    public void SetCapacity(int capacity)
    {
        m_capacity = capacity;
    }

    public void Swap(int slotIndex, int otherSlotIndex)
    {
        if (slotIndex < Capacity && otherSlotIndex < Capacity)
        {
            m_items.Swap(slotIndex, otherSlotIndex);
            m_version++;
        }
    }

    public void SetStat(int slotIndex, ItemStat stat, PropertyValue value)
    {
        value = value.Convert(stat.Type);
        if (m_items.SetStat(slotIndex, stat, value))
        {
            m_version++;
        }
    }
    
    public void RemoveStat(int slotIndex, ItemStat stat)
    {
        if (m_items.RemoveStat(slotIndex, stat))
        {
            m_version++;
        }
    }
    
    /// <summary>
    /// Three cases. Into an empty target, up to amount moves. Onto a compatible stack, only its
    /// free room moves: 5 onto 8 of MaxStack 10 moves 2, leaving 3 and 10. Otherwise the slots swap
    /// whole.
    /// </summary>
    private void MoveItemsImpl(int sourceIndex, int targetIndex, int amount)
    {
        if (TryGetSlot(sourceIndex, out var sourceSlot))
        {
            if (!TryGetSlot(targetIndex, out var targetSlot))
            {
                amount = Mathf.Min(amount, sourceSlot.Amount);
                
                m_items.AddItems(targetIndex, sourceSlot.Item, amount, sourceSlot.Stats, sourceSlot.Item.MaxStack, true);
                m_items.SetAmount(sourceIndex, sourceSlot.Amount - amount);
                m_version++;
                return;
            }

            if (sourceSlot.IsCompatible(targetSlot.Item, targetSlot.Stats))
            {
                amount = Mathf.Min(amount, sourceSlot.Amount);
                amount = Mathf.Min(amount, Mathf.Max(0, targetSlot.Item.MaxStack - targetSlot.Amount));
                m_items.SetAmount(sourceIndex, sourceSlot.Amount - amount);
                m_items.SetAmount(targetIndex, targetSlot.Amount + amount);
                m_version++;
                return;
            }

            m_items.Swap(sourceIndex, targetIndex);
            m_version++;
        }
    }

    /// <summary>
    /// Clamps the hint into [0, Capacity - 1], fills from the hint to the end, then wraps over the
    /// slots before it. With Capacity 16 and hint 20, the hint becomes 15, the first pass covers
    /// slot 15 and the second covers slots 0 to 14.
    /// </summary>
    private int AddImpl(ItemDefinition item, int amount, PropertySetReader stats, int hintSlotIndex)
    {
        hintSlotIndex = Mathf.Clamp(hintSlotIndex, 0, Capacity - 1);
        
        int inserted = m_items.AddItems(item, amount, stats, item.MaxStack, hintSlotIndex, Capacity - hintSlotIndex, true);
        inserted += m_items.AddItems(item, amount - inserted, stats, item.MaxStack, 0, hintSlotIndex, true);

        if (inserted > 0)
        {
            m_version++;
        }
        
        return inserted;
    }

    void IPersistentBehaviour<DataInventory>.Load(DataInventory data)
    {
        // Capacity is restored only when dynamic and positive, matching Save, which writes 0
        // otherwise.
        if (HasDynamicCapacity && data.Capacity > 0)
        {
            m_capacity = data.Capacity;
        }
        m_items.Deserialize(data.Slots);
        m_version++;
    }

    void IPersistentBehaviourBase<DataInventory>.Save(DataInventory data)
    {
        data.Capacity = HasDynamicCapacity ? m_capacity : 0;
        data.Slots = m_items.Serialize();
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        // Removes loaded slots at index Capacity or above.
        for (int i = Capacity; i < m_items.SlotCount; i++)
        {
            m_items.RemoveItem(i);
        }
    }

    void IStatsProvider.GetStats(PropertySet result)
    {
        // Storage is reported only for inventories with more than one slot.
        if (Capacity > 1)
        {
            result.Set(RuntimeAssetCache<DynamicStats>.Instance.Storage, Capacity);
        }
    }
}

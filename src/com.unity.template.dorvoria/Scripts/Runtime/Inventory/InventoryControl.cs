/*
 * Carries inventory commands from a client to the server as one network message. The public
 * helpers turn each inventory into a NetworkIdentity plus the index of its InventoryBase
 * component, and then send the command. On the server, OnReceive tells the operations apart by
 * three things: which endpoint is empty, whether the item is valid, and what the target slot hint
 * holds. It runs the validation hooks and then calls the matching private overload, which takes
 * the sending player's object. The static m_tmpStats is scratch storage shared by Deserialize and
 * MoveSlots.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public struct InventoryControl : INetworkCall, INetworkSerializable
{
    /// <summary>
    /// Registers the command type under id 69 when the game loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        CommandMessage.Register<InventoryControl>(69);
    }

    /// <summary>
    /// Addresses one InventoryBase across the network by its object's NetworkIdentity and its index
    /// among the InventoryBase components on that object. A default value with a null Identity
    /// marks an absent endpoint, and OnReceive reads that as part of the operation code.
    /// </summary>
    [Serializable]
    struct NetworkInventory
    {
        public NetworkIdentity Identity;
        public int ComponentIndex;
    }

    NetworkInventory m_source;
    /// <summary>
    /// Slot hints pick the slot an operation works on. When the target is absent, m_targetSlotHint
    /// instead holds DropFlags for a drop or trash, 0 for restack, or any other value for clear.
    /// </summary>
    int m_sourceSlotHint;
    NetworkInventory m_target;
    int m_targetSlotHint;
    InventoryItem m_item;

    /// <summary>
    /// Writes the fields in a fixed order that Deserialize reads back the same way. Reordering one
    /// side without the other corrupts every field after the change.
    /// </summary>
    public void Serialize(NetworkWriter writer)
    {
        writer.WriteNetworkIdentity(m_source.Identity);
        writer.WritePackedUInt32((uint)m_source.ComponentIndex);
        writer.WritePackedUInt32((uint)m_sourceSlotHint);
        writer.WriteNetworkIdentity(m_target.Identity);
        writer.WritePackedUInt32((uint)m_target.ComponentIndex);
        writer.WritePackedUInt32((uint)m_targetSlotHint);
        NetworkInventorySerialization.SerializeSlot(writer, m_item);
    }

    public void Deserialize(NetworkReader reader)
    {
        m_source.Identity = reader.ReadNetworkIdentity();
        m_source.ComponentIndex = (int)reader.ReadPackedUInt32();
        m_sourceSlotHint = (int)reader.ReadPackedUInt32();
        m_target.Identity = reader.ReadNetworkIdentity();
        m_target.ComponentIndex = (int)reader.ReadPackedUInt32();
        m_targetSlotHint = (int)reader.ReadPackedUInt32();
        // m_tmpStats is handed in as the storage for the received item's stats.
        m_item = NetworkInventorySerialization.DeserializeSlot(reader, m_tmpStats);
    }

    /// <summary>
    /// Picks the operation from which sides are virtual. Both virtual or both real sends a normal
    /// transfer. Real to virtual creates the item in the target and leaves the source alone.
    /// Virtual to real trashes it from the source.
    /// </summary>
    public static void Transfer(InventoryBase source, int sourceSlotHint, InventoryBase target, int targetSlotHint, InventoryItem item)
    {
        bool inventoryIsVirtual = source is IInventoryVirtual;
        bool targetIsVirtual = target is IInventoryVirtual;
        if (inventoryIsVirtual == targetIsVirtual)
        {
            TransferInternal(source, sourceSlotHint, target, targetSlotHint, item);
        }
        else if (targetIsVirtual)
        {
            Create(target, targetSlotHint, item);
        }
        else
        {
            Trash(source, sourceSlotHint, item);
        }
    }

    static void TransferInternal(InventoryBase source, int sourceSlotHint, InventoryBase target, int targetSlotHint, InventoryItem item)
    {
        // Nothing is sent when the item is invalid or when either inventory has no NetworkIdentity
        // on its object.
        if (item.IsValid && TryGetNetInventory(source, out var netSource) && TryGetNetInventory(target, out var netTarget))
        {
            SendCommand(netSource, sourceSlotHint, netTarget, targetSlotHint, item);
        }
    }

    public static void TransferAll(InventoryBase source, InventoryBase target)
    {
        // A null item with both endpoints set is what the server treats as transfer-all.
        if (TryGetNetInventory(source, out var netSource) && TryGetNetInventory(target, out var netTarget))
        {
            SendCommand(netSource, 0, netTarget, 0, InventoryItem.Null);
        }
    }

    public static void Create(InventoryBase target, int targetSlotHint, InventoryItem item)
    {
        // Sent with an empty source, which the server reads as create. The target must be virtual
        // here and again on the server.
        if (item.IsValid && target.TryCast<InventoryBase, IInventoryVirtual>(out _) && TryGetNetInventory(target, out var netTarget))
        {
            SendCommand(new NetworkInventory(), 0, netTarget, targetSlotHint, item);
        }
    }

    public static void Trash(InventoryBase inventory, int slotHint, InventoryItem item)
    {
        if (item.IsValid && TryGetNetInventory(inventory, out var net))
        {
            // The Trash flag travels in the target slot hint because there is no target.
            SendCommand(net, slotHint, new NetworkInventory(), (int)DropFlags.Trash, item);
        }
    }

    public static void Drop(InventoryBase inventory, int slotHint, InventoryItem item, bool reuseLastBox = false)
    {
        if (item.IsValid && TryGetNetInventory(inventory, out var net))
        {
            // RequestRpc is always set, so the server answers this client with the spawned crate's
            // identity. With reuseLastBox the flags are 6 instead of 4.
            DropFlags flags = DropFlags.RequestRpc;
            flags |= reuseLastBox ? DropFlags.ReuseLastBox : 0;
            SendCommand(net, slotHint, new NetworkInventory(), (int)flags, item);
        }
    }

    public static void Restack(InventoryBase inventory)
    {
        if (TryGetNetInventory(inventory, out var net))
        {
            // A null item with no target and hint 0 is decoded as restack, and hint 1 below as
            // clear.
            SendCommand(net, 0, new NetworkInventory(), 0, InventoryItem.Null);
        }
    }

    public static void Clear(InventorySlotsBase inventory)
    {
        if (TryGetNetInventory(inventory, out var net))
        {
            SendCommand(net, 0, new NetworkInventory(), 1, InventoryItem.Null);
        }
    }

    static void SendCommand(NetworkInventory source, int sourceSlotHint, NetworkInventory target, int targetSlotHint, InventoryItem item)
    {
        InventoryControl command;
        command.m_source = source;
        command.m_sourceSlotHint = sourceSlotHint;
        command.m_target = target;
        command.m_targetSlotHint = targetSlotHint;
        command.m_item = item;
        CommandMessage.Send(ref command, 0);
    }

    /// <summary>
    /// Messages from connections that have no player object are dropped.
    /// </summary>
    public void OnReceive(NetworkConnection sender)
    {
        if (sender.TryGetPlayer(out GameObject player))
        {
            if (m_source.Identity == null)
            {
                // Create: the target has to resolve and be virtual. An invalid item only logs a
                // warning.
                if (TryGetVirtualInventory(m_target, out InventoryBase target) && ValidateCommand(null, target, player))
                {
                    if (m_item.IsValid)
                    {
                        Create(player, target, m_targetSlotHint, m_item.Item, m_item.Amount, m_item.Stats);
                    }
                    else
                    {
                        Debug.LogWarningFormat("Create with null item for inventory: '{0}'", target.gameObject);
                    }
                }
            }
            else if (TryGetInventory(m_source, out InventoryBase source))
            {
                if (m_target.Identity == null)
                {
                    if (m_item.IsValid)
                    {
                        if (ValidateCommand(source, null, player))
                        {
                            // Trash is tested before the drop flags, so a set Trash bit wins over
                            // ReuseLastBox and RequestRpc.
                            DropFlags flags = (DropFlags)m_targetSlotHint;
                            if ((flags & DropFlags.Trash) != 0)
                            {
                                Trash(player, source, m_sourceSlotHint, m_item.Item, m_item.Amount, m_item.Stats);
                            }
                            else
                            {
                                bool reuseLastBox = (flags & DropFlags.ReuseLastBox) != 0;
                                bool requestRpc = (flags & DropFlags.RequestRpc) != 0;
                                // The sender connection is passed only when RequestRpc is set, and
                                // it is the only connection told about a spawned crate.
                                Drop(player, source, m_sourceSlotHint, m_item.Item, m_item.Amount, m_item.Stats, reuseLastBox, requestRpc ? sender : null);
                            }
                        }
                    }
                    else if (m_targetSlotHint == 0)
                    {
                        if (ValidateCommand(source, source, player))
                        {
                            Restack(player, source);
                        }
                    }
                    else if (ValidateCommand(source, null, player))
                    {
                        Clear(player, source);
                    }
                }
                else if (TryGetInventory(m_target, out InventoryBase target) && ValidateCommand(source, target, player))
                {
                    if (m_item.IsValid)
                    {
                        Transfer(player, source, m_sourceSlotHint, target, m_targetSlotHint, m_item.Item, m_item.Amount, m_item.Stats);
                    }
                    else
                    {
                        TransferAll(player, source, target);
                    }
                }
            }
        }
    }

    static void Create(GameObject user, InventoryBase target, int targetSlotHint, ItemDefinition item, int amount, PropertySetReader stats)
    {
        // Server-side create adds the received item straight into the virtual target at the hinted
        // slot.
        target.Add(user, item, stats, amount, targetSlotHint);
    }

    static void Trash(GameObject user, InventoryBase inventory, int slotIndexHint, ItemDefinition item, int amount, PropertySetReader stats)
    {
        // Server-side trash removes the amount from the source at the hinted slot without putting
        // it anywhere.
        inventory.Remove(user, item, stats, amount, slotIndexHint);
    }

    /// <summary>
    /// Reuses the player's last drop crate only when three things hold: it was asked for, a
    /// LastDropBox is on the player, and the crate's ActiveUsers rules pass for the player.
    /// Otherwise a new weighted-random crate is made in front of the player. With no crate prefab
    /// configured, the item is trashed instead.
    /// </summary>
    static void Drop(GameObject user, InventoryBase inventory, int slotIndexHint, ItemDefinition item, int amount, PropertySetReader stats, bool reuseLastBox, NetworkConnection rpcTarget)
    {
        if (reuseLastBox && user.TryGetComponent(out LastDropBox last) &&
            last.LastDropInventory.TryGetComponentSafe<ActiveUsers>(out var status) && status.TestRules(user, true))
        {
            Transfer(user, inventory, slotIndexHint, last.LastDropInventory.Inventory, 0, item, amount, stats);
        }
        else
        {
            DropCrate prefab = InventoryDrop.GetRandomDropPrefab();
            if (prefab == null)
            {
                Debug.LogError("NamedPrefab with DropCrate component not found, trashing item instead");
                Trash(user, inventory, slotIndexHint, item, amount, stats);
                return;
            }
            // Items are moved into the crate before it is spawned on the network. The crate is
            // then remembered as the player's last drop box, and the requesting client, if any, is
            // sent its identity.
            DropCrate crate = InventoryDrop.CreateForPlayer(user.transform, prefab);
            Transfer(user, inventory, slotIndexHint, crate.Inventory, 0, item, amount, stats);
            NetworkServer.Spawn(crate.netIdentity);
            user.GetOrAddComponent<LastDropBox>().LastDropInventory = crate;
            if (rpcTarget != null)
            {
                InventoryControlResponse.SendDropInventorySpawnedRpc(crate.netIdentity, rpcTarget);
            }
        }
    }

    /// <summary>
    /// Handles source and target being the same inventory when the target slot holds a different
    /// item or different stats. The two slots are then exchanged rather than merged: Inventory
    /// swaps them directly, and InventorySlotsBase does it with removes and adds. Every other case,
    /// including merging into a matching stack, goes through InventoryBase.Transfer.
    /// </summary>
    static void Transfer(GameObject user, InventoryBase source, int sourceSlotHint, InventoryBase target, int targetSlotHint, ItemDefinition item, int amount, PropertySetReader stats)
    {
        if ((source == target) && target.TryCast(out Inventory inventory) && inventory.TryGetSlot(targetSlotHint, out InventoryItem targetSlot))
        {
            if ((targetSlot.Item != item) || !targetSlot.Stats.Matches(stats))
            {
                inventory.Swap(sourceSlotHint, targetSlotHint);
                return;
            }
        }
        if ((source == target) && target.TryCast(out InventorySlotsBase slots) && slots.TryGetSlot(targetSlotHint, out InventoryItem slot))
        {
            if ((slot.Item != item) || !slot.Stats.Matches(stats))
            {
                // Both slots are emptied before either is refilled, so each Add finds its
                // destination slot free.
                slots.Remove(user, slot.Item, slot.Stats, slot.Amount, targetSlotHint);
                slots.Remove(user, item, stats, amount, sourceSlotHint);
                slots.Add(user, item, stats, amount, targetSlotHint);
                slots.Add(user, slot.Item, slot.Stats, slot.Amount, sourceSlotHint);
                return;
            }
        }
        InventoryBase.Transfer(source, target, item, stats, amount, sourceSlotHint, targetSlotHint);
    }

    /// <summary>
    /// True when either side is virtual, when the source is an aggregate or slot-based inventory,
    /// or when the target is an aggregate that contains the source.
    /// </summary>
    public static bool CanTransferAll(InventoryBase source, InventoryBase target)
    {
        return
            source.TryCast<InventoryBase, IInventoryVirtual>(out _) ||
            target.TryCast<InventoryBase, IInventoryVirtual>(out _) ||
            source.TryCast<InventoryBase, InventoryAggregate>(out _) ||
            source.TryCast<InventoryBase, InventorySlotsBase>(out _) ||
            (target.TryCast<InventoryBase, InventoryAggregate>(out var group) && group.Inventories.Contains(source));
    }

    static void TransferAll(GameObject user, InventoryBase source, InventoryBase target)
    {
        if (source.TryCast<InventoryBase, InventoryAggregate>(out var group))
        {
            if (group.Inventories.Contains(target))
            {
                group.MoveItemsInto((Inventory)target);
                return;
            }
            foreach (Inventory inventory in group.Inventories)
            {
                // When the player empties its own inventory, the first pass is limited to item
                // tier 0. Moves from any other object ignore tier.
                int maxItemTier = (user == source.gameObject) ? 0 : int.MaxValue;
                MoveSlots(user, inventory, inventory, inventory.SlotCount, target, maxItemTier);
            }
        }
        else if (target.TryCast<InventoryBase, InventoryAggregate>(out var targetGroup) && targetGroup.Inventories.Contains(source))
        {
            targetGroup.MoveItemsOut((Inventory)source);
        }
        else if (source.TryCast(out InventorySlotsBase slots))
        {
            int maxItemTier = (user == source.gameObject) ? 0 : int.MaxValue;
            MoveSlots(user, source, slots, slots.Capacity, target, maxItemTier);
        }
        else
        {
            Debug.LogError($"Cannot TransferAll from {source.gameObject} to {target.gameObject}");
        }
    }

    /// <summary>
    /// Moves each slot's stack as far as the target's space allows. Items whose definition has an
    /// ItemTier above maxItemTier are skipped, and the lowest skipped tier is kept. Definitions
    /// without that stat always move. If a pass moves nothing but skipped something, it retries
    /// with that lowest tier. Example: tiers 2 and 3 with limit 0 move nothing. A second pass with
    /// limit 2 moves the tier 2 items and, having moved some, leaves tier 3 behind.
    /// </summary>
    static void MoveSlots(GameObject user, InventoryBase source, InventorySlotsBase sourceSlots, int slotCount, InventoryBase target, int maxItemTier)
    {
        int moved = 0;
        int failedMinTier = int.MaxValue;
        ItemStat itemTier = RuntimeAssetCache<CommonStats>.Instance.ItemTier;
        for (int i = 0; i < slotCount; i++)
        {
            if (sourceSlots.TryGetSlot(i, out InventoryItem item))
            {
                if ((maxItemTier < int.MaxValue) && (item.Item.Stats.TryGet(itemTier, out PropertyValue itemTierProperty)) && (itemTierProperty.Int > maxItemTier))
                {
                    failedMinTier = Math.Min(failedMinTier, itemTierProperty.Int);
                    continue;
                }
                // Stats are captured into the scratch set before Remove changes the source slot,
                // and Add reads them from there. The set is cleared after each slot.
                m_tmpStats.SetStats(item.Stats);
                int space = target.GetSpace(item.Item, item.Stats, item.Amount);
                int targetVersion = target.Version;
                // Remove is asked only for the amount the target has room for, and Add only for
                // what Remove actually took, so any remainder stays in the source slot.
                int removed = (space > 0) ? source.Remove(null, item.Item, item.Stats, space, i) : 0;
                bool targetChanged = targetVersion != target.Version;
                int added = (removed > 0) ? target.Add(null, item.Item, m_tmpStats, removed, 0) : 0;
                m_tmpStats.Clear();
                moved += added;
                // When the whole stack left and the removal did not change the target's version,
                // index i is examined again on the next iteration.
                if ((removed == item.Amount) && !targetChanged)
                {
                    i--;
                }
            }
        }
        if ((moved == 0) && (failedMinTier < int.MaxValue))
        {
            MoveSlots(user, source, sourceSlots, slotCount, target, failedMinTier);
        }
    }

    static void Restack(GameObject user, InventoryBase inventory)
    {
        if (inventory is IInventoryRestack restacker)
        {
            restacker.Restack();
        }
        else
        {
            Debug.LogError($"Cannot restack from {inventory.gameObject}");
        }
    }

    static void Clear(GameObject user, InventoryBase inventory)
    {
        if (inventory is InventorySlotsBase slots)
        {
            // Walks from the last slot down to 0, removing the full amount of each occupied slot.
            for (int i = slots.Capacity - 1; i >= 0; i--)
            {
                if (slots.TryGetSlot(i, out InventoryItem slot))
                {
                    inventory.Remove(null, slot.Item, slot.Stats, slot.Amount, i);
                }
            }
        }
        else
        {
            Debug.LogError($"Cannot clear {inventory.gameObject}");
        }
    }

    static bool TryGetNetInventory(InventoryBase inventory, out NetworkInventory netInventory)
    {
        // Looks for the NetworkIdentity on the inventory's own object. When it is missing, returns
        // false with a default value.
        if (inventory.TryGetComponent(out netInventory.Identity))
        {
            netInventory.ComponentIndex = inventory.GetComponentIndex<InventoryBase>();
            return true;
        }
        netInventory = new NetworkInventory();
        return false;
    }

    static bool TryGetVirtualInventory(NetworkInventory netInventory, out InventoryBase inventory)
    {
        if (!TryGetInventory(netInventory, out inventory))
        {
            return false;
        }
        // A target that resolves but is not virtual is refused with a warning.
        if (!inventory.TryCast<InventoryBase, IInventoryVirtual>(out _))
        {
            Debug.LogWarningFormat("Inventory must be virtual: '{0}'", netInventory.Identity.gameObject);
            return false;
        }
        return true;
    }

    static bool TryGetInventory(NetworkInventory netInventory, out InventoryBase inventory)
    {
        inventory = null;
        // Resolves the component by its index among the InventoryBase components on the identity's
        // object. A null identity or an unresolved index logs a warning and fails.
        if (netInventory.Identity != null)
        {
            inventory = netInventory.Identity.gameObject.GetComponentByIndex<InventoryBase>(netInventory.ComponentIndex);
        }
        if (inventory == null)
        {
            Debug.LogWarningFormat("Inventory not found on game object: '{0}'", (netInventory.Identity != null) ? netInventory.Identity.gameObject.name : "<null>");
            return false;
        }
        return true;
    }

    public static bool ValidateCommand(InventoryBase source, InventoryBase target, GameObject user)
    {
        // Runs ValidateTransfer on the source, and on the target if it is a different inventory,
        // each time with the full source, target and user. A command that uses one inventory for
        // both sides validates it once.
        if (source != null)
        {
            source.ValidateTransfer(source, target, user);
        }
        if ((target != null) && (target != source))
        {
            target.ValidateTransfer(source, target, user);
        }
        return true;
    }

    // Internal state & enums

    static PropertySet m_tmpStats = new PropertySet(8);

    /// <summary>
    /// Flags packed into the target slot hint of drop and trash commands. The values are distinct
    /// bits, so they combine.
    /// </summary>
    [Flags]
    enum DropFlags
    {
        None = 0,
        Trash = 1,
        ReuseLastBox = 2,
        RequestRpc = 4,
    }
}

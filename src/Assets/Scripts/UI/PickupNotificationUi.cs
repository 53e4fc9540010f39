/*
 * Shows a short-lived list of items that were recently added to either the local player's
 * inventory or their drillship's cargo, chosen by m_source. Each frame, Update checks whether the
 * options allow this source. It then compares the source's Version with the last version read, and
 * on a change it rebuilds per-item totals and diffs them against the previous totals. Only
 * increases become list entries, and these are pushed to m_uiItems and kept visible for m_duration
 * seconds. ClearUi resets the list, the timer and the visible root, and it runs when the option is
 * off, the source is gone or the timer runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickupNotificationUi : MonoBehaviour
{
    public enum SourceKind
    {
        Player,
        Cargo,
    }

    [NotNull, SerializeField] private GameObject m_root;
    [NotNull, SerializeField] private GameObject m_container;
    [SerializeField] private int m_maxSlotCount = 5;
    [SerializeField] private SourceKind m_source;
    [SerializeField] private float m_duration = 3f;
    [SerializeField] private bool m_showInitialItems = true;

    [SerializeField] private ItemCollection<InventoryItem> m_uiItems;

    private TrainCrewMember m_crew;
    private Cargo m_cargo;
    private Inventory m_playerInventory;
    private InventoryBase m_sourceInventory;

    /// <summary>
    /// Per-item totals for the current read. It is swapped with m_previousItems after each diff, so
    /// neither dictionary is reallocated.
    /// </summary>
    private Dictionary<ItemDefinition, int> m_items = new Dictionary<ItemDefinition, int>(64);
    private Dictionary<ItemDefinition, int> m_previousItems = new Dictionary<ItemDefinition, int>(64);
    private List<InventoryItem> m_addedItems = new List<InventoryItem>();
    /// <summary>
    /// Version of the source inventory last read; any mismatch with the source's Version triggers a
    /// new diff.
    /// </summary>
    private int m_version = -1;
    private float m_remainingTime;

    private void OnEnable()
    {
        ClearUi();
        // Forgetting the source makes the next inventory found count as a new source, whose
        // contents are shown only when m_showInitialItems is set.
        m_sourceInventory = null;
    }

    private void Update()
    {
        if (!IsSourceEnabled(m_source))
        {
            // Clears only while a notification is still timing, so a disabled source costs nothing
            // per frame.
            if (m_remainingTime > 0.0f)
            {
                ClearUi();
            }

            return;
        }

        var previousSourceInventory = m_sourceInventory;

        if (TryGetSource(out m_sourceInventory) && m_version != m_sourceInventory.Version)
        {
            UpdateAddedItems();
            // When the inventory differs from last frame's, the diff was taken against another
            // inventory's totals, so it is shown only if m_showInitialItems allows it.
            if (m_showInitialItems || m_sourceInventory == previousSourceInventory)
            {
                // For example, 7 added entries with m_maxSlotCount 5 keeps the first 5 and removes
                // 2.
                int count = Mathf.Min(m_addedItems.Count, m_maxSlotCount);
                m_addedItems.RemoveRange(count, m_addedItems.Count - count);
                m_uiItems.SetData(m_addedItems.GetEnumerator());
                m_root.gameObject.SetActive(count > 0);
                // Every change restarts the full display time.
                m_remainingTime = m_duration;
            }
            else
            {
                ClearUi();
            }
        }

        m_remainingTime -= Time.deltaTime;
        // A timer that reaches below zero, or a source that could not be found this frame, hides
        // the list.
        if (m_sourceInventory == null || m_remainingTime < 0.0f)
        {
            ClearUi();
        }
    }

    public bool TryGetItem(int index, out ItemDefinition item, out int amount)
    {
        var inventoryItem = m_addedItems.At(index);
        item = inventoryItem.Item;
        amount = inventoryItem.Amount;
        // An entry whose item is null reports failure.
        return item != null;
    }

    private static bool IsSourceEnabled(SourceKind source)
    {
        switch (source)
        {
            case SourceKind.Player:
                return (Options.Instance.PickupNotifications & PickupNotificationsMode.Backpack) != 0;

            case SourceKind.Cargo:
                return (Options.Instance.PickupNotifications & PickupNotificationsMode.Cargo) != 0;

            default:
                return false;
        }
    }

    private bool TryGetSource(out InventoryBase inventory)
    {
        // The player's Inventory component is cached on the local player.
        if (m_source == SourceKind.Player && Player.Local.TryCacheComponentSafe(ref m_playerInventory))
        {
            inventory = m_playerInventory;
            return true;
        }

        // Cargo is reached through the local player's crew member and that member's primary
        // drillship.
        if (m_source == SourceKind.Cargo
            && Player.Local.TryCacheComponentSafe(ref m_crew)
            && m_crew.PrimaryDrillship.TryCacheComponentSafe(ref m_cargo))
        {
            inventory = m_cargo;
            return true;
        }

        inventory = null;
        return false;
    }

    private void ClearUi()
    {
        m_addedItems.Clear();
        m_remainingTime = 0.0f;
        TemplateCollection.Ensure(m_container);
        m_root.gameObject.SetActive(false);
    }

    private void UpdateAddedItems()
    {
        m_version = m_sourceInventory.Version;
        m_items.Clear();

        // Cargo totals sum all of its sub-inventories; any sub-inventory that is not an Inventory
        // becomes null and adds nothing.
        if (m_sourceInventory is Cargo cargo)
        {
            foreach (var subInventory in cargo.Inventories)
            {
                AddContents(subInventory as Inventory, m_items);
            }
        }
        else if (m_sourceInventory is Inventory inventory)
        {
            AddContents(inventory, m_items);
        }

        foreach (var item in m_items)
        {
            // A missing key leaves previousAmount at 0, so only new items or higher totals count,
            // and decreases are ignored. For example, 3 before and 5 now adds 2, while 4 of a new
            // item adds 4.
            if (!m_previousItems.TryGetValue(item.Key, out int previousAmount) || previousAmount < item.Value)
            {
                // m_addedItems is cleared only by ClearUi, so further pickups while the list is
                // visible add to the existing entry. For example, an entry of 2 becomes 5 after 3
                // more are picked up.
                int addedItemIndex = m_addedItems.FindIndex(x => x.Item == item.Key);
                if (addedItemIndex >= 0)
                {
                    // The entry is read out, its amount raised, and stored back into the list.
                    var inventoryItem = m_addedItems[addedItemIndex];
                    inventoryItem.Amount += item.Value - previousAmount;
                    m_addedItems[addedItemIndex] = inventoryItem;
                }
                else
                {
                    InventoryItem newItem = default;
                    newItem.Item = item.Key;
                    newItem.Amount = item.Value - previousAmount;
                    m_addedItems.Add(newItem);
                }
            }
        }

        // The old previous totals are emptied and reused as next read's m_items, while this read's
        // totals become the baseline.
        m_previousItems.Clear();
        (m_previousItems, m_items) = (m_items, m_previousItems);
    }

    private static void AddContents(Inventory inventory, Dictionary<ItemDefinition, int> result)
    {
        if (inventory != null)
        {
            foreach (var slot in inventory.Slots)
            {
                if (slot.IsValid)
                {
                    // Slots holding the same item are summed into one total.
                    result[slot.Item] = result.GetValueOrDefault(slot.Item) + slot.Amount;
                }
            }
        }
    }
}

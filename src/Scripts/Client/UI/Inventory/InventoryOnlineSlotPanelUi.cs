/*
 * Presents the online cargo of the context object as one flat list of slots, merging every stack
 * with the same item and matching stats into a single entry. Each frame, Refresh finds the cargo
 * through OnlineCargoConnector. It rebuilds the shown items only when the cargo object, its
 * Version or the filter's category has changed. UpdateCache sums amounts per item-and-stats key
 * and copies them into a sorted cache that TryGetSlot reads. UpdateContent adds one empty trailing
 * slot while capacity remains and writes the used/total header.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;


public class InventoryOnlineSlotPanelUi : MonoBehaviour, IInventoryView, ILocalizable
{
    [NotNull]
    [SerializeField]
    private UiContext m_context;
    [SerializeField]
    private ItemCollection<InventorySlotUiData> m_items;
    [SerializeField]
    private InventoryCategoryFilter              m_filter;
    [SerializeField]
    private TextMeshProUGUI                      m_title;
    [SerializeField]
    private LocalizedString m_inventoryHeader = "Inventory slots: {0} / {1}";

    private OnlineCargoConnector m_connector;

    /// <summary>
    /// the online cargo reference we are currently using
    /// </summary>
    private OnlineCargo m_cargo;
    private ItemCategory m_viewCategory;
    private Dictionary<CacheItem, int> m_lookup = new Dictionary<CacheItem, int>();
    /// <summary>
    /// Can be longer than the lookup count, and entries past that count are cleared to default.
    /// </summary>
    private InventoryItem[]            m_cache  = EmptyArray<InventoryItem>.Value;
    /// <summary>
    /// -1 matches neither a real cargo version nor the 0 used when there is no cargo, so it forces
    /// a rebuild on the next Refresh.
    /// </summary>
    private int                        m_cargoVersion  = -1;

    public int InventoryIndex => 0;
    InventoryBase IInventoryView.Inventory => m_cargo;
    /// <summary>
    /// One more than the merged entries, counting the trailing empty slot even when UpdateContent
    /// leaves it out at full capacity.
    /// </summary>
    public int SlotCount      => m_lookup.Count + 1;
    /// <summary>
    /// Needs a cargo to be present.
    /// </summary>
    public int InventoryCount => m_cargo.Inventories.Count;

    private void Awake()
    {
        LocalizationManager.Localize(this);
    }

    private void OnEnable()
    {
        Refresh();
    }
    public void Update()
    {
        Refresh();
    }

    public bool IsAvailable()
    {
        UpdateCargo();
        return m_cargo != null;
    }

    private void Refresh()
    {
        UpdateCargo();

        var viewCategory = m_filter ? m_filter.ActiveCategory : null;
        var version      = m_cargo ? m_cargo.Version : 0;
        // A changed category reference or cargo version triggers the rebuild. When neither has
        // changed, the items are left as they are.
        if (m_viewCategory != viewCategory || m_cargoVersion != version)
        {
            m_viewCategory = viewCategory;
            m_cargoVersion = version;
            UpdateContent();
        }
    }

    private void UpdateCargo()
    {
        // Cargo comes only from an enabled connector on the context object, so a disabled or
        // missing connector gives null.
        var cargo = m_context.Context.TryCacheComponentSafe(ref m_connector) && m_connector.enabled ? m_connector.OnlineCargo : null;
        if (m_cargo != cargo)
        {
            m_cargo        = cargo;
            m_cargoVersion = -1;
        }
    }

    private void UpdateContent()
    {
        UpdateCache(m_cargo, out var usedSlotCount, out var totalCapacity);

        if (m_title != null)
        {
            m_title.SetTextFormat(m_inventoryHeader.Text, usedSlotCount, totalCapacity);
        }

        // Example: 7 used of 10 capacity shows the merged entries plus one empty slot, while 10 of
        // 10 shows only the merged entries.
        var slotCount = usedSlotCount >= totalCapacity
            ? m_lookup.Count
            : m_lookup.Count + 1;

        using (m_items.Clear())
        {
            m_items.AddItems(this, slotCount, m_cache);
        }
    }

    /// <summary>
    /// Update cache to have a list of unique items, where physical inventory slots holding the same item are all merged into a
    /// single (indexed) item, with <see cref="InventoryItem.Amount"/> > 1
    /// </summary>
    /// <param name="cargo">source inventory</param>
    /// <param name="usedSlotCount">total slots used (including multiple instances of non-stackable item)</param>
    /// <param name="totalCapacity">total capacity available in all of the source inventories</param>
    private void UpdateCache(OnlineCargo cargo, out int usedSlotCount, out int totalCapacity)
    {
        m_lookup.Clear();

        usedSlotCount     = 0;
        totalCapacity     = 0;
        if (cargo != null)
        {
            foreach (var inventory in cargo.Inventories)
            {
                totalCapacity += inventory.Capacity;
                usedSlotCount += inventory.UsedSlotCount;

                for (var j = 0; j < inventory.SlotCount; ++j)
                {
                    if (inventory.TryGetSlot(j, out var slot))
                    {
                        if (m_filter == null || m_filter.ActiveCategory == null || m_filter.ActiveCategory == slot.Item.Category)
                        {
                            var key = new CacheItem
                                {
                                    Item  = slot.Item,
                                    Stats = slot.Stats,
                                };
                            // Example: three slots holding the same item with matching stats and
                            // amounts 5, 5 and 3 become one entry with amount 13.
                            m_lookup[key] = m_lookup.GetValueOrDefault(key) + slot.Amount;
                        }
                    }
                }
            }
        }

        ArrayHelper.EnsureCapacity(ref m_cache, m_lookup.Count);
        // Clears the whole array, so positions past the new entry count read as empty.
        Array.Clear(m_cache, 0, m_cache.Length);

        if (cargo != null)
        {
            var index = 0;
            foreach (var pair in m_lookup)
            {
                m_cache[index] = new InventoryItem(pair.Key.Item, pair.Value, pair.Key.Stats);
                ++index;
            }

            // Sorts the full array with InventoryItemComparer, including any cleared trailing
            // entries.
            Array.Sort(m_cache, InventoryItemComparer.Instance);
        }
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_inventoryHeader);
    }

    public bool TryGetSlot(int slotIndex, out InventoryItem slot)
    {
        // The cache is rebuilt on every call, so the result reflects the cargo's current contents
        // even between Refresh rebuilds.
        UpdateCache(m_cargo, out _, out _);
        if (slotIndex < m_cache.Length)
        {
            slot = m_cache[slotIndex];
            // Cleared entries have no item, so they return false just like indices past the array.
            return slot.Item != null && slot.Amount > 0;
        }
        slot = default;
        return false;
    }

    private struct CacheItem : IEquatable<CacheItem>
    {
        public ItemDefinition       Item;
        public PropertySetReader    Stats;

        public bool Equals(CacheItem other)
        {
            return Item == other.Item && Stats.Matches(other.Stats);
        }

        public override bool Equals(object obj)
        {
            return obj is CacheItem other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Only the item is hashed, so keys that differ in stats share a hash while Equals
            // still keeps them apart through Stats.Matches.
            return Item.GetHashCode();
        }
    }
}

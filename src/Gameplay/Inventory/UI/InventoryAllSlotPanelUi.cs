/*
 * Shows every item used by an available recipe as one inventory view, narrowed by the active
 * category and an optional item filter, then sorted. On enable, UpdateLookup collects the output
 * and input items of each recipe whose required upgrades are all present, and Refilter rebuilds
 * the sorted cache and pushes it into the slot collection. Refilter runs again when the filter's
 * active category changes or ItemFilter is assigned a different asset. Each slot reports its item
 * with amount 1.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

public class InventoryAllSlotPanelUi : InventoryTabUi, IInventoryView, ILocalizable, IComparer<ItemDefinition>
{
    [NotNull]
    [SerializeField]
    private UiContext m_context;

    [SerializeField]
    private ItemCollection<InventorySlotUiData> m_items;

    [SerializeField]
    private TextMeshProUGUI m_title;

    [SerializeField]
    private LocalizedString m_inventoryHeader = (LocalizedString)"Inventory slots: {0} / {1}";

    [NotNull]
    [SerializeField]
    private AllInventory m_allInventory;

    [NotNull]
    [SerializeField]
    private InventoryCategoryFilter m_filter;

    /// <summary>
    /// Category the cache was last built for; Update compares it every frame to detect a change,
    /// and null means every category passes.
    /// </summary>
    private ItemCategory m_viewCategory;

    [SerializeField]
    private ItemFilterAsset m_itemFilter;

    public ItemFilterAsset ItemFilter
    {
        get
        {
            return m_itemFilter;
        }
        set
        {
            if (m_itemFilter != value)
            {
                m_itemFilter = value;
                Refilter();
            }
        }
    }

    /// <summary>
    /// Set of candidate items, so an item used by several recipes appears once.
    /// </summary>
    private HashSet<ItemDefinition> m_lookup = new HashSet<ItemDefinition>();
    /// <summary>
    /// Filtered and sorted items; Data is read with Count as its length, so entries past Count are
    /// never sorted or shown.
    /// </summary>
    private ArrayList<ItemDefinition> m_cache = new ArrayList<ItemDefinition>(16);

    int IInventoryView.SlotCount => m_cache.Count;
    InventoryBase IInventoryView.Inventory => m_allInventory;
    public override InventoryTabKind TabKind => InventoryTabKind.AllInventory;
    public override bool IsAvailable => m_allInventory != null;
    public override int InventoryCount => 1;

    public override IInventoryView this[int inventoryIndex]
    {
        get
        {
            // Only index 0 exists because InventoryCount is 1.
            if (inventoryIndex != 0)
                return null;
            return this;
        }
    }

    private void Awake()
    {
        LocalizationManager.Localize(this);
    }

    private void OnEnable()
    {
        // The lookup is rebuilt only here, so upgrade changes show up the next time the panel is
        // enabled.
        UpdateLookup();
        Refilter();
    }

    private void Update()
    {
        if (m_viewCategory != m_filter.ActiveCategory)
            Refilter();
    }

    private void Refilter()
    {
        m_cache.Clear();
        m_viewCategory = m_filter.ActiveCategory;

        foreach (ItemDefinition itemDefinition in m_lookup)
        {
            if (m_viewCategory == null || m_viewCategory == itemDefinition.Category)
            {
                if (m_itemFilter == null || m_itemFilter.Includes(itemDefinition))
                    m_cache.Add(itemDefinition);
            }
        }

        // Sorts just the first Count entries of Data in place, using this panel's Compare.
        Array.Sort(m_cache.Data, 0, m_cache.Count, this);

        if (m_title != null)
        {
            // Both placeholders get the cache count, so 12 shown items give "12 / 12".
            m_title.SetTextFormat(m_inventoryHeader.Text, m_cache.Count, m_cache.Count);
        }

        using (m_items.Clear())
            m_items.AddItemDefinitions(this, m_cache.Count, m_cache.Data);
    }

    private void UpdateLookup()
    {
        m_lookup.Clear();

        // With no context or no TrainUpgrades above it, upgrades is null and IsRecipeAvailable
        // accepts every recipe.
        var upgrades = m_context.Context != null ? m_context.Context.GetComponentInParent<TrainUpgrades>() : null;

        foreach (Recipe recipe in RuntimeAssetDatabase.Get<Recipe>())
        {
            if (IsRecipeAvailable(upgrades, recipe))
            {
                m_lookup.Add(recipe.Output.Item);
                foreach (var input in recipe.Inputs)
                    m_lookup.Add(input.Item);
            }
        }
    }

    private bool IsRecipeAvailable(TrainUpgrades upgrades, Recipe recipe)
    {
        if (upgrades != null)
        {
            foreach (var upgrade in recipe.RequiredUpgrades)
            {
                if (!upgrades.Upgrades.Contains(upgrade))
                    return false;
            }
        }

        return true;
    }

    bool IInventoryView.TryGetSlot(int slotIndex, out InventoryItem slot)
    {
        if (slotIndex < m_cache.Count)
        {
            // Amount is fixed at 1, so a slot exists for any non-null cached item.
            slot = new InventoryItem(m_cache[slotIndex], 1);
            return slot.Item != null && slot.Amount > 0;
        }

        slot = default;
        return false;
    }

    /// <summary>
    /// Nulls sort last; items produced by a recipe come before those that are not, ordered by the
    /// Order of their first recipe, and the rest by name. Example: x with recipe Order 3 and y with
    /// none gives -1, so x comes first.
    /// </summary>
    int IComparer<ItemDefinition>.Compare(ItemDefinition x, ItemDefinition y)
    {
        if (x == null)
            return y == null ? 0 : 1;
        if (y == null)
            return -1;

        var resources = RuntimeAssetCache<GameResources>.Instance;
        var xRecipes = resources.RecipesByOutput.GetValueOrDefault(x, EmptyArray<Recipe>.Value);
        var yRecipes = resources.RecipesByOutput.GetValueOrDefault(y, EmptyArray<Recipe>.Value);
        if (xRecipes.Length > 0 && yRecipes.Length > 0)
            return xRecipes[0].Order.CompareTo(yRecipes[0].Order);
        if (xRecipes.Length > 0)
            return -1;
        if (yRecipes.Length > 0)
            return 1;
        return x.Name.CompareTo(y.Name);
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        // Called through Localize in Awake, before OnEnable first formats the header.
        handler.Process(ref m_inventoryHeader);
    }
}

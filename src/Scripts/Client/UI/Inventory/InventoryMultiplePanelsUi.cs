/*
 * Shows the online cargo of the context object as one panel per inventory. Refresh runs on enable
 * and every frame: it resolves the cargo through UpdateInventories, then rebuilds the panel
 * collection only when the filter's active category or the cargo's version differs from the cached
 * pair. TryGetSlot maps a slot index counted across all inventories onto one inventory.
 */
using UnityEngine;


public class InventoryMultiplePanelsUi : MonoBehaviour, IInventoryView
{
    [NotNull]
    [SerializeField]
    private UiContext m_context;

    [SerializeField]
    private InventoryCategoryFilter     m_filter;
    [SerializeField]
    private ItemCollection<InventorySlotsBase> m_inventories;


    private OnlineCargoConnector m_connector;
    private OnlineCargo m_cargo;
    private int           m_slotCount;
    private ItemCategory  m_viewCategory;
    /// <summary>
    /// Starts at -1 so that the first Refresh sees a change even when there is no cargo and the
    /// version read is 0.
    /// </summary>
    private int           m_cargoVersion = -1;


    public GameObject InventorySource  => m_context.Context;
    InventoryBase IInventoryView.Inventory  => m_cargo;
    public int        SlotCount        => m_slotCount;
    public int        InventoryCount   => m_cargo ? m_cargo.Inventories.Count : 0;

    public bool TryGetSlot(int slotIndex, out InventoryItem slot)
    {
        if (slotIndex < SlotCount)
        {
            // index is the overall position of the current inventory's first slot: with index 4
            // and Capacity 6 the inventory covers 4 to 9, so slotIndex 7 becomes local slot 3.
            var index = 0;
            foreach (var element in m_cargo.Inventories)
            {
                if (slotIndex <= index + element.Capacity - 1)
                {
                    slot = element.GetSlot(slotIndex - index);
                    // An empty slot, with no item or a zero amount, is still written to slot but
                    // reported as false.
                    return slot.Item != null && slot.Amount > 0;

                }
                index += element.SlotCount;
            }
        }
        slot = default;
        return false;
    }

    public bool IsAvailable()
    {
        UpdateInventories();
        return m_cargo != null;
    }

    private void OnEnable()
    {
        Refresh();
    }
    public void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        UpdateInventories();

        var viewCategory = m_filter ? m_filter.ActiveCategory : null;
        var version     = m_cargo ? m_cargo.Version : 0;
        if (m_viewCategory != viewCategory || m_cargoVersion != version)
        {
            m_viewCategory = viewCategory;
            m_cargoVersion = version;
            UpdateContent();
        }
    }

    private void UpdateInventories()
    {
        var cargo = m_context.Context.TryCacheComponentSafe(ref m_connector) && m_connector.enabled ? m_connector.OnlineCargo : null;
        if (m_cargo != cargo)
        {
            m_cargo        = cargo;
            // Forces the next Refresh to rebuild the panels for the new cargo even if its version
            // matches the old one.
            m_cargoVersion = -1;
        }

        // Recomputed on every call, so SlotCount follows capacity changes; with no cargo
        // InventoryCount is 0 and the total stays 0.
        m_slotCount = 0;
        for (var i = 0; i < InventoryCount; ++i)
        {
            m_slotCount += m_cargo.Inventories[i].Capacity;
        }
    }

    private void UpdateContent()
    {
        using (m_inventories.Clear())
        {
            if (m_cargo != null)
            {
                foreach (var inventory in m_cargo.Inventories)
                {
                    m_inventories.Add(inventory);
                }
            }
        }
    }
}

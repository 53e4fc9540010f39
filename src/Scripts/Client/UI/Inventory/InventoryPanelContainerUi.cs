/*
 * Presents every inventory component on either the context user or the context object as one tab,
 * and rebuilds that list each frame. Two flags choose whether virtual inventories (those castable
 * to IInventoryVirtual) and non-virtual ones are included. The filtered list is copied into the
 * item collection that the indexer reads.
 */
using System.Collections.Generic;
using UnityEngine;


public class InventoryPanelContainerUi : InventoryTabUi
{
    [NotNullAttribute]
    [SerializeField]
    private UiContext m_context;

    [SerializeField]
    private InventoryTabKind m_tabKind;
    [SerializeField]
    private bool m_userInventory = true;
    [SerializeField]
    private bool m_includeNonVirtual = true;
    [SerializeField]
    private bool m_includeVirtual;
    [SerializeField]
    private ItemCollection<InventorySlotsBase> m_inventories;

    private List<InventorySlotsBase> m_activeInventories = new List<InventorySlotsBase>(4);

    public GameObject InventorySource => m_userInventory ? m_context.User : m_context.Context;

    public override InventoryTabKind TabKind               => m_tabKind;
    /// <summary>
    /// For the user's inventory only a user object is needed. Otherwise the context object must
    /// carry an InventoryBase.
    /// </summary>
    public override bool             IsAvailable           => m_userInventory ? m_context.User != null : m_context.Context.TryGetComponentSafe(out InventoryBase _);
    public override int              InventoryCount        => m_activeInventories.Count;
    /// <summary>
    /// The count comes from m_activeInventories while this reads m_inventories, so both are filled
    /// in the same order by RefreshInventories.
    /// </summary>
    public override IInventoryView   this[int inventoryIndex] => m_inventories.Storage.Elements.At(inventoryIndex) as IInventoryView;

    private void OnEnable()
    {
        RefreshInventories();
    }

    private void Update()
    {
        RefreshInventories();
    }

    private void RefreshInventories()
    {
        m_activeInventories.Clear();
        if (InventorySource != null)
        {
            InventorySource.GetComponents(m_activeInventories);
            if (!m_includeVirtual)
            {
                m_activeInventories.RemoveAll(s => s.TryCast(out IInventoryVirtual _));
            }
            if (!m_includeNonVirtual)
            {
                // With both include flags false, the list ends up empty.
                m_activeInventories.RemoveAll(s => !s.TryCast(out IInventoryVirtual _));
            }
        }

        using (m_inventories.Clear())
        {
            foreach (var inventory in m_activeInventories)
            {
                m_inventories.Add(inventory);
            }
        }
    }
}

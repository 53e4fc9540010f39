/*
 * Shows inventory counts for a fixed set of items on world-space slots. Each LateUpdate first
 * refreshes m_amount from m_inventory, indexed in step with m_panel.Items, and then pushes each
 * slot's item icon and count to its ItemDisplayWorldUi.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class InventoryDisplayPanelUi : MonoBehaviour
{
    [System.Serializable]
    public struct Slot
    {
        [NotNull] public ItemDisplayWorldUi SlotUi;
        /// <summary>
        /// Indexes both m_panel.Items and m_amount, so it must be below the item count taken in
        /// Awake.
        /// </summary>
        public int ItemIndex;
    }    
    
    [NotNull]
    [SerializeField] private ItemDisplayPanel m_panel;
    [SerializeField] private Inventory m_inventory;

    [SerializeField] private Slot[] m_slots = EmptyArray<Slot>.Value;

    private int[] m_amount = EmptyArray<int>.Value;

    private void Awake()
    {
        // m_amount is sized once here, and UpdateAmount and AssignItems both rely on its length
        // matching m_panel.Items.Count.
        Array.Resize(ref m_amount, m_panel.Items.Count);
    }

    private void LateUpdate()
    {
        UpdateAmount();
        AssignItems();
    }

    private void AssignItems()
    {
        foreach (Slot slot in m_slots)
        {
            ItemDefinition item = m_panel.Items[slot.ItemIndex];
            
            slot.SlotUi.SetItem(item != null ? item.Icon : null, m_amount[slot.ItemIndex], 0, Color.white);
        }
    }

    private void UpdateAmount()
    {
        if (m_inventory != null)
        {
            for (int i = 0; i < m_panel.Items.Count; i++)
            {
                ItemDefinition itemDef = m_panel.Items[i];
                m_amount[i] = itemDef != null ? m_inventory.GetAmount(itemDef, int.MaxValue) : 0;
            }
        }
        else
        {
            // Without an inventory every count reads zero instead of keeping the last values.
            Array.Clear(m_amount, 0, m_amount.Length);
        }
    }
}

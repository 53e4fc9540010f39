/*
 * Draws an InventorySlotsBase as a grid of slot widgets with an optional category filter, a
 * slot-usage counter and a title. SetData is the entry point. It resets the column layout when a
 * different inventory is assigned and rebuilds the contents only when the filter category or the
 * inventory Version changes. UpdateContents copies the slots that pass the filter into m_cache,
 * packed to the front, and hands that cache to the item collection. TryGetSlot reads from the
 * cache, so slot indices seen through this view refer to filtered positions. Localizing resets the
 * version so the next SetData redraws the text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventorySlotPanelUi : ItemElement<InventorySlotsBase>, IInventoryView, ILocalizable
{
	[SerializeField]
	private ItemCollection<InventorySlotUiData, InventorySlotUi> m_items;

	[SerializeField]
	private InventoryCategoryFilter m_filter;

	[NotNull]
	[SerializeField]
	private GridLayoutGroup m_grid;

	[SerializeField]
	private TextMeshProUGUI m_title;

	[SerializeField]
	[LocalizedStringFormat("{0}.inventory.hold", "Inventory hold")]
	private LocalizedString m_inventoryHold = "Inventory slots: {0} / {1}";

	[SerializeField]
	private TextMeshProUGUI m_hold;

	private InventorySlotsBase m_inventory;

	/// <summary>
	/// Holds the filtered slots built by UpdateContents. Its indices, not the inventory's, are what
	/// TryGetSlot and the slot widgets use.
	/// </summary>
	private InventoryItem[] m_cache = EmptyArray<InventoryItem>.Value;

	private InventoryUiData m_uiData;

	private ItemObject m_itemObject;

	private ItemCategory m_viewCategory;

	private int m_inventoryVersion = -1;

	public ArraySlice<InventorySlotUi> Elements => m_items.Storage.Elements;

	public int SlotCount
	{
		get
		{
			if (!(m_inventory != null))
			{
				// Returns -1 while no inventory is assigned.
				return -1;
			}
			return m_inventory.Capacity;
		}
	}

	public InventoryBase Inventory => m_inventory;

	private void Awake()
	{
		LocalizationManager.Localize(this);
	}

	public override void SetData(in InventorySlotsBase inventory)
	{
		if (m_inventory != inventory)
		{
			m_inventory = inventory;
			m_inventoryVersion = -1;
			// Columns are recomputed only when the inventory object itself changes, not when its
			// contents change.
			SetColumnCount(m_inventory.GetColumnCount(ref m_uiData));
		}
		ItemCategory itemCategory = ((m_filter != null) ? m_filter.ActiveCategory : null);
		if (m_viewCategory != itemCategory || m_inventoryVersion != m_inventory.Version)
		{
			m_viewCategory = itemCategory;
			m_inventoryVersion = m_inventory.Version;
			UpdateContents();
		}
	}

	public void UpdateContents()
	{
		int capacity = m_inventory.Capacity;
		if (m_hold != null)
		{
			string hold = m_inventory.GetHold(ref m_uiData);
			// The inventory's own hold format takes precedence. When it is empty, the localized
			// default is used. Either way it is filled with used slots and capacity, for example
			// "Inventory slots: 3 / 10".
			if (string.IsNullOrEmpty(hold))
			{
				m_hold.SetTextFormat(m_inventoryHold.Text, m_inventory.UsedSlotCount, capacity);
			}
			else
			{
				m_hold.SetTextFormat(hold, m_inventory.UsedSlotCount, capacity);
			}
		}
		if (m_title != null)
		{
			string title = m_inventory.GetTitle(ref m_uiData, ref m_itemObject);
			if (string.IsNullOrEmpty(title))
			{
				m_title.gameObject.SetActive(value: false);
			}
			else
			{
				m_title.gameObject.SetActive(value: true);
				m_title.text = title;
			}
		}
		ArrayHelper.EnsureCapacity(ref m_cache, capacity);
		// Clearing the whole cache removes items left over from an earlier, longer rebuild, which
		// would otherwise fill the positions past count.
		Array.Clear(m_cache, 0, m_cache.Length);
		int count = 0;
		for (int i = 0; i < capacity; i++)
		{
			// With no category, every slot is kept in place, empty ones included. With a category,
			// only non-empty matching items are kept, packed to the front. For example, capacity 4
			// with [toolA, empty, ore, toolB] filtered by tool gives [toolA, toolB, empty, empty].
			if ((m_inventory.TryGetSlot(i, out var slot) && slot.Item != null && slot.Item.Category == m_viewCategory) || m_viewCategory == null)
			{
				m_cache[count] = slot;
				count++;
			}
		}
		using (m_items.Clear())
		{
			// Always creates capacity elements, so positions removed by the filter still show as
			// empty slots.
			m_items.AddItems(this, capacity, m_cache);
		}
	}

	public bool TryGetSlot(int slotIndex, out InventoryItem slot)
	{
		slot = m_cache.At(slotIndex);
		return slot.Item != null;
	}

	public bool TryGetElement(int slotIndex, out InventorySlotUi elementUi)
	{
		InventorySlotUi inventorySlotUi = ((slotIndex < 0 || slotIndex >= Elements.Count) ? null : Elements[slotIndex]);
		elementUi = inventorySlotUi;
		return elementUi != null;
	}

	private void SetColumnCount(int columnCount)
	{
		// A positive count fixes the number of columns. Zero or a negative count switches the grid
		// to flexible, and the constraint count is clamped to at least 1.
		m_grid.constraint = ((columnCount > 0) ? GridLayoutGroup.Constraint.FixedColumnCount : GridLayoutGroup.Constraint.Flexible);
		m_grid.constraintCount = Math.Max(1, columnCount);
	}

	void ILocalizable.Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_inventoryHold);
		// Resetting the version makes the next SetData rebuild with the newly localized hold text.
		m_inventoryVersion = -1;
	}
}

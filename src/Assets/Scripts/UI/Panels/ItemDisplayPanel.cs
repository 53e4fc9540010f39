/*
 * Holds a fixed number of item slots for a display. An optional filter limits which items can be
 * placed in a slot. A version counter rises on each effective change and on each load. The slots
 * are saved to and loaded from a Data component.
 */
using System;
using UnityEngine;

public class ItemDisplayPanel : MonoBehaviour, IPersistentBehaviour<ItemDisplayPanel.Data> {

	[SerializeField][Tooltip("Defines item categories this display panel can show")]
	ItemFilterAsset m_filter;

	[SerializeField] ItemDefinition[] m_items = EmptyArray<ItemDefinition>.Value;

	int m_version;

	[Display(23)]
	public int SlotCount => m_items.Length;
	public int Version => m_version;

	public int EmptySlotCount {
		get {
			int result = 0;
			for (int i = 0; i < m_items.Length; i++) {
				if (m_items[i] == null) {
					result++;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Returns the first matching index. Passing null finds the first empty slot.
	/// </summary>
	public bool TryFindSlot(ItemDefinition item, out int slotIndex) {
		slotIndex = Array.IndexOf(m_items, item);
		return slotIndex >= 0;
	}

	public ItemDefinition this[int slotIndex] {
		get {
			return m_items[slotIndex];
		}
		set {
			// A null filter or a null value is always accepted. An item the filter rejects is
			// ignored without any error.
			if (m_filter == null || value == null || m_filter.Includes(value)) {
				ref var item = ref m_items[slotIndex];
				// Assigning the value a slot already holds leaves the version unchanged.
				if (item != value) {
					item = value;
					m_version++;
				}
			}
		}
	}

	public ItemFilterAsset Filter => m_filter;
	public ArrayReader<ItemDefinition> Items => m_items;

	[Validate("ItemDisplayPanel must have at least one item, each item represents a display.\r\nItems can be null by default, usually it will be assigned by player in game.")]
	protected bool ValidateHasSlots => m_items.Length != 0;

	void IPersistentBehaviourBase<Data>.Save(Data data) {
		// Saves a cloned array, so later slot changes do not alter the saved data.
		data.Items = m_items.CloneArray();
	}

	void IPersistentBehaviour<Data>.Load(Data data) {
		data.Items.CopyToAndClear(m_items);
		// The version rises on every load, even when the loaded items match the current ones.
		m_version++;
	}

	public class Data : DataComponent {
		public ItemDefinition[] Items;
	}
}

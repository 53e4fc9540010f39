/*
 * Keeps a snapshot of an inventory's slots: item, amount and stats per slot, with all stats
 * flattened into one shared store indexed by offset and count. Reset stores the snapshot without
 * comparing. Update compares each slot with the snapshot, stores the new values and returns a bit
 * field of changed slots.
 */
using UnityEngine;

namespace Dorvoria
{
	public class InventoryState
	{
		public struct InventoryElement
		{
			public ItemDefinition Item;
			public int Amount;
			public int StatOffset;
			public int StatCount;
		}
		private int m_itemCount;
		private ArrayStore<InventoryElement> m_items = new ArrayStore<InventoryElement>(16);
		private ArrayStore<PropertyItem> m_stats = new ArrayStore<PropertyItem>(16);

		public int Count => m_itemCount;
		/// <summary>
		/// Indices past the snapshot count read as an empty element.
		/// </summary>
		public InventoryElement this[int index] => index >= m_itemCount ? default : m_items[index];
		public ArrayReader<PropertyItem> Stats => m_stats.Data;
		public PropertyItem GetStat(int statIndex) => m_stats[statIndex];
		public void Reset(Inventory inventory)
		{
			m_itemCount = inventory.SlotCount;
			int statCount = 0;
			for(int i = 0; i < m_itemCount; i++)
			{
				StoreElement(i, inventory.Slots[i], ref statCount);
			}
		}
		public T Update<T>(Inventory inventory) where T : unmanaged, IBitField<T>
		{
			T result = default;
			int statCount = 0;
			// Covers the larger of the old and new counts so slots that vanished are compared as
			// InventoryItem.Null. Example: a snapshot of 5 slots and an inventory of 3 compares
			// slots 3 and 4 against Null. The count is capped at T's bit length, so slots beyond
			// it are not tracked.
			int itemCount = Mathf.Max(inventory.SlotCount, m_itemCount);
			itemCount = Mathf.Min(itemCount, MathUtil.GetBitLength<T>());
			m_itemCount = itemCount;
			for(int i = 0; i < itemCount; i++)
			{
				InventoryItem slot = i < inventory.SlotCount ? inventory.Slots[i] : InventoryItem.Null;
				if(HasSlotChanged(i, slot))
				{
					MathUtil.SetBit(ref result, i);
				}
				StoreElement(i, slot, ref statCount);
			}
			return result;
		}
		public bool HasSlotChanged(int slotIndex, InventoryItem slot)
		{
			InventoryElement state = m_items.GetValueOrDefault(slotIndex);
			return state.Item != slot.Item || state.Amount != slot.Amount || HasStatsChanged(state.StatOffset, state.StatCount, slot.Stats);
		}
		/// <summary>
		/// A different stat count counts as a change before any values are compared.
		/// </summary>
		private bool HasStatsChanged(int statOffset, int statCount, PropertySetReader stats)
		{
			if(stats.Items.Count != statCount)
			{
				return true;
			}
			for(int i = 0; i < statCount; i++)
			{
				if(stats.Items[i] != m_stats[statOffset + i])
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Appends the slot's stats at statCount and records their offset and count, advancing
		/// statCount for the next slot.
		/// </summary>
		private int StoreElement(int slotIndex, InventoryItem slot, ref int statCount)
		{
			InventoryElement element;
			element.Item = slot.Item;
			element.Amount = slot.Amount;
			element.StatOffset = statCount;
			element.StatCount = slot.Stats.Items.Count;
			foreach(PropertyItem stat in slot.Stats.Items)
			{
				m_stats[statCount] = stat;
				statCount++;
			}
			m_items[slotIndex] = element;
			return statCount;
		}
	}
}

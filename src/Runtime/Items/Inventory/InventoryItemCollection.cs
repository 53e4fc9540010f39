/*
 * Holds inventory slots in a Unity-serialized array, along with two derived counts: the slot
 * count, which bounds the range that lookups, searches, sorting and serialization use, and the
 * number of occupied slots. Writes first call EnsureSlot to grow the array and raise the slot
 * count. They then go through SetSlot or ClearSlot, which keep the occupied count in step.
 * Removals then call TryReduceSlotCount to trim trailing empty slots. Adding splits an amount
 * across a slot range, and each slot takes what fits under maxStack. Stat sets belong to slots and
 * are refilled or cleared in place, and both counts are rebuilt from the array after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Profiling;
namespace Dorvoria
{
	[Serializable]
	public class InventoryItemCollection : ISerializationCallbackReceiver
	{
		/// <summary>
		/// Logical length of the slot array. EnsureSlot raises it to cover any written index,
		/// TryReduceSlotCount lowers it, and RefreshSlotCounts sets it to one past the last
		/// occupied slot. It is not serialized, so it is rebuilt after loading.
		/// </summary>
		private int m_slotCount;
		/// <summary>
		/// Number of occupied slots, kept in step by SetSlot when it fills an empty slot and by
		/// ClearSlot when it empties an occupied one.
		/// </summary>
		private int m_usedSlotCount;
		[SerializeField]
		private InventoryItem[] m_slots = EmptyArray<InventoryItem>.Value;
		public int SlotCount => m_slotCount;
		public int UsedSlotCount => m_usedSlotCount;
		public InventoryReader Slots => new InventoryReader(m_slots, m_slotCount);
		/// <summary>
		/// Indices at or past the slot count report empty without reading the array.
		/// </summary>
		public bool IsEmpty(int slotIndex) => slotIndex >= m_slotCount || m_slots[slotIndex].Item == null;

		public bool TryGetSlot(int slotIndex, out InventoryItem slot)
		{
			if(slotIndex >= m_slotCount)
			{
				slot = default;
				return false;
			}
			slot = m_slots[slotIndex];
			return slot.Item != null;
		}
		/// <summary>
		/// Fills slots firstSlot to firstSlot + slotCount - 1 in index order until the amount is
		/// used up, and returns how many were placed. Example with maxStack 10: slot 0 holds 7
		/// compatible items and slot 1 is empty, so adding 8 puts 3 in slot 0 and 5 in slot 1 and
		/// returns 8. An empty slot early in the range is filled before a partial stack later on.
		/// </summary>
		public int AddItems(ItemDefinition item, int amount, PropertySetReader stats, int maxStack, int firstSlot, int slotCount, bool useEmptySlots = true)
		{
			if(amount <= 0)
			{
				return 0;
			}
			int remainingAmount = amount;
			int lastSlot = firstSlot + slotCount;
			for(int i = firstSlot; i < lastSlot && remainingAmount > 0; i++)
			{
				// Grows the array and slot count so the ref below is in bounds.
				EnsureSlot(i);
				remainingAmount -= AddItems(ref m_slots[i], item, remainingAmount, stats, maxStack, useEmptySlots);
			}
			return amount - remainingAmount;
		}
		public int AddItems(int slotIndex, ItemDefinition item, int amount, PropertySetReader stats, int maxStack, bool useEmptySlots = true)
		{
			if(amount <= 0)
			{
				return 0;
			}
			EnsureSlot(slotIndex);
			return AddItems(ref m_slots[slotIndex], item, amount, stats, maxStack, useEmptySlots);
		}
		/// <summary>
		/// When allowed, places items into an empty slot, capped at maxStack; otherwise tops up a
		/// compatible stack up to maxStack. Returns the amount taken, or 0 if neither case applies.
		/// </summary>
		private int AddItems(ref InventoryItem slot, ItemDefinition item, int amount, PropertySetReader stats, int maxStack, bool useEmptySlots)
		{
			if(useEmptySlots && slot.Item == null)
			{
				amount = Math.Min(amount, maxStack);
				SetSlot(ref slot, item, amount, stats);
				return amount;
			}
			if(slot.IsCompatible(item, stats))
			{
				// Math.Max keeps a stack already above maxStack from yielding negative room.
				int availableStack = Math.Max(0, maxStack - slot.Amount);
				amount = Math.Min(amount, availableStack);
				slot.Amount += amount;
				return amount;
			}
			return 0;
		}
		public void SetItem(int slotIndex, ItemDefinition item, int amount, PropertySetReader stats)
		{
			EnsureSlot(slotIndex);
			SetSlot(ref m_slots[slotIndex], item, amount, stats);
		}
		public bool RemoveItem(int slotIndex)
		{
			bool result = ClearSlot(ref m_slots[slotIndex]);
			TryReduceSlotCount(slotIndex);
			return result;
		}
		/// <summary>
		/// After clearing, moves the cleared entry to the array's last index and shifts every later
		/// entry down by one, keeping the order of the rest.
		/// </summary>
		public void RemoveItemAndShift(int index)
		{
			RemoveItem(index);
			if(index < m_slots.Length - 1)
			{
				InventoryItem firstRow = m_slots[index];
				Array.Copy(m_slots, index + 1, m_slots, index, m_slots.Length - 1 - index);
				m_slots[m_slots.Length - 1] = firstRow;
			}
		}
		/// <summary>
		/// An amount of zero or below clears the slot through RemoveItem, which also updates the
		/// counts.
		/// </summary>
		public void SetAmount(int slotIndex, int amount)
		{
			if(amount > 0)
			{
				m_slots[slotIndex].Amount = amount;
			}
			else
			{
				RemoveItem(slotIndex);
			}
		}
		/// <summary>
		/// Swaps only when at least one slot is occupied; that slot decides which index EnsureSlot
		/// grows. Both indices are then checked for trimming. Returns false for the same index or
		/// for two empty slots.
		/// </summary>
		public bool Swap(int firstSlot, int secondSlot)
		{
			if(firstSlot == secondSlot)
			{
				return false;
			}
			if(TryGetSlot(firstSlot, out var source))
			{
				EnsureSlot(secondSlot);
				m_slots[firstSlot] = m_slots[secondSlot];
				m_slots[secondSlot] = source;
				TryReduceSlotCount(firstSlot);
				TryReduceSlotCount(secondSlot);
				return true;
			}
			if(TryGetSlot(secondSlot, out source))
			{
				EnsureSlot(firstSlot);
				m_slots[secondSlot] = m_slots[firstSlot];
				m_slots[firstSlot] = source;
				TryReduceSlotCount(firstSlot);
				TryReduceSlotCount(secondSlot);
				return true;
			}
			return false;
		}
		public bool SetStat(int slotIndex, ItemStat stat, PropertyValue value)
		{
			if(slotIndex < m_slotCount)
			{
				return SetStat(ref m_slots[slotIndex], stat, value);
			}
			return false;
		}
		public bool RemoveStat(int slotIndex, ItemStat stat)
		{
			if(TryGetStats(slotIndex, out var stats))
			{
				if(stats != null)
				{
					return stats.Remove(stat);
				}
				return false;
			}
			return false;
		}
		public bool ClearStats(int slotIndex)
		{
			if(TryGetStats(slotIndex, out var stats) && stats != null && stats.Count > 0)
			{
				stats.Clear();
				return true;
			}
			return false;
		}
		public void Clear()
		{
			for(int i = 0; i < m_slotCount; i++)
			{
				ClearSlot(ref m_slots[i]);
			}
			m_slotCount = 0;
			m_usedSlotCount = 0;
		}
		private bool TryGetStats(int slotIndex, out PropertySet stats)
		{
			if(TryGetSlot(slotIndex, out var slot))
			{
				// The set may be null when the slot has no stat set of its own, so callers check
				// it.
				stats = PropertySetReader.GetInternalSet(slot.Stats);
				return true;
			}
			stats = null;
			return false;
		}
		private bool SetStat(ref InventoryItem slot, ItemStat stat, PropertyValue value)
		{
			if(slot.Item == null)
			{
				return false;
			}
			PropertySet set = PropertySetReader.GetInternalSet(slot.Stats);
			if(set != null)
			{
				set.Set(stat, value);
			}
			else
			{
				// A slot without a set gets a new one holding just this stat.
				slot.Stats = new PropertySet(stat, value);
			}
			return true;
		}
		/// <summary>
		/// Counts the slot as used only when it was empty. An existing stat set is refilled in
		/// place, and a clone is made only for non-empty stats, so stat-less slots keep no set.
		/// </summary>
		private void SetSlot(ref InventoryItem slot, ItemDefinition item, int amount, PropertySetReader stats)
		{
			if(slot.Item == null)
			{
				m_usedSlotCount++;
			}
			slot.Item = item;
			slot.Amount = amount;
			PropertySet set = PropertySetReader.GetInternalSet(slot.Stats);
			if(set != null)
			{
				set.SetStats(stats);
			}
			else if(stats.Count > 0)
			{
				slot.Stats = stats.Clone();
			}
		}
		/// <summary>
		/// Keeps the slot's stat set but clears it in place, so SetSlot can refill it later.
		/// Returns whether the slot was occupied, and only then lowers the used count.
		/// </summary>
		private bool ClearSlot(ref InventoryItem slot)
		{
			bool result = slot.Item != null;
			slot.Item = null;
			slot.Amount = 0;
			PropertySetReader.GetInternalSet(slot.Stats)?.Clear();
			if(result)
			{
				m_usedSlotCount--;
			}
			return result;
		}
		private void EnsureSlot(int index)
		{
			int slotCount = index + 1;
			ArrayHelper.EnsureCapacity(ref m_slots, slotCount);
			m_slotCount = Math.Max(m_slotCount, slotCount);
		}
		/// <summary>
		/// Trims only when the changed slot is the last counted one, then walks back over every
		/// trailing empty slot. Example: with a count of 5, slots 3 and 4 empty and slot 4 changed,
		/// the count drops to 3.
		/// </summary>
		private void TryReduceSlotCount(int modifiedSlot)
		{
			if(modifiedSlot == m_slotCount - 1)
			{
				while(m_slotCount > 0 && m_slots[m_slotCount - 1].Item == null)
				{
					m_slotCount--;
				}
			}
		}
		public bool TryFindSlot(ItemDefinition item, int firstSlot, out int resultSlot)
		{
			for(resultSlot = firstSlot; resultSlot < SlotCount; resultSlot++)
			{
				if(Slots[resultSlot].Item == item)
				{
					return true;
				}
			}
			return false;
		}
		public bool TryFindSlot(ItemDefinition item, PropertySetReader stats, int firstSlot, out int resultSlot)
		{
			for(resultSlot = firstSlot; resultSlot < SlotCount; resultSlot++)
			{
				if(Slots[resultSlot].IsCompatible(item, stats))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Sums the amounts of matching slots in order, stopping once the total reaches
		/// maxRequiredAmount, and clamps the result to it. Example: with matching stacks of 5 and 3
		/// and a maximum of 6, it adds 5, then 3 to reach 8, and returns 6.
		/// </summary>
		public int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount)
		{
			int result;
			int slotIndex;
			// TryFindSlot writes the next matching index back into slotIndex, and the increment
			// resumes the search after it.
			for(result = 0, slotIndex = 0; result < maxRequiredAmount && TryFindSlot(item, stats, slotIndex, out slotIndex); slotIndex++)
			{
				result += Slots[slotIndex].Amount;
			}
			return Math.Min(result, maxRequiredAmount);
		}
		public int GetAmount(ItemDefinition item, int maxRequiredAmount)
		{
			int result;
			int slotIndex;
			for(result = 0, slotIndex = 0; result < maxRequiredAmount && TryFindSlot(item, slotIndex, out slotIndex); slotIndex++)
			{
				result += Slots[slotIndex].Amount;
			}
			return Math.Min(result, maxRequiredAmount);
		}
		/// <summary>
		/// Clamps the request to the amount present and returns what was removed; removing
		/// everything clears the slot through SetAmount.
		/// </summary>
		public int Remove(int slotIndex, int amountToRemove)
		{
			if(amountToRemove > 0 && TryGetSlot(slotIndex, out var slot))
			{
				amountToRemove = Math.Min(slot.Amount, amountToRemove);
				var targetAmount = slot.Amount - amountToRemove;
				SetAmount(slotIndex, targetAmount);
				return amountToRemove;
			}
			return 0;
		}
		/// <summary>
		/// Rebuilds both counts from the array: items at indices 0 and 3 give a slot count of 4 and
		/// a used count of 2. A null array becomes empty.
		/// </summary>
		private void RefreshSlotCounts()
		{
			m_usedSlotCount = 0;
			m_slotCount = 0;
			if(m_slots == null)
			{
				m_slots = EmptyArray<InventoryItem>.Value;
				return;
			}
			InventoryItem[] slots = m_slots;
			for(int i = 0; i < slots.Length; i++)
			{
				if(slots[i].Item != null)
				{
					m_slotCount = i + 1;
					m_usedSlotCount++;
				}
			}
		}
		public void Sort(IComparer<InventoryItem> comparer)
		{
			// Only the counted range is sorted; spare entries past it stay in place.
			Array.Sort(m_slots, 0, m_slotCount, comparer);
		}
		/// <summary>
		/// Writes the counted range, including empty slots inside it, converting each entry to
		/// DataInventorySlot.
		/// </summary>
		public DataInventorySlot[] Serialize()
		{
			DataInventorySlot[] slots = new DataInventorySlot[m_slotCount];
			for(int i = 0; i < m_slotCount; i++)
			{
				slots[i] = m_slots[i];
			}
			return slots;
		}
		/// <summary>
		/// Copies the given slots to the front, then clears leftover entries past them so they are
		/// not counted. Counts are recomputed afterwards, and null empties everything.
		/// </summary>
		public void Deserialize(DataInventorySlot[] slots)
		{
			if(slots != null)
			{
				ArrayHelper.EnsureCapacity(ref m_slots, slots.Length);
				for(int i = 0; i < slots.Length; i++)
				{
					m_slots[i] = slots[i];
				}
				if(m_slots.Length > slots.Length)
				{
					Array.Clear(m_slots, slots.Length, m_slots.Length - slots.Length);
				}
				RefreshSlotCounts();
			}
			else
			{
				Array.Clear(m_slots, 0, m_slots.Length);
				m_slotCount = 0;
				m_usedSlotCount = 0;
			}
		}
		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}
		/// <summary>
		/// Unity does not serialize the count fields, so they are recomputed from the loaded array.
		/// </summary>
		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			RefreshSlotCounts();
		}
	}
}

/*
 * Presents several child Inventory components as one inventory: queries and changes walk
 * m_inventories in registration order, and each child is asked only for the amount still
 * outstanding. Version adds a private base counter to the children's versions, so it moves when
 * any child changes and when membership changes. AddBatch simulates the whole batch with CanAdd
 * before it changes anything. The extension methods report slot usage and move items between the
 * members and another inventory.
 */
using System;
using System.Collections.Generic;

using Unity.Mathematics;

using UnityEngine;

namespace Rock.InventorySystem
{
	public abstract class InventoryAggregate : InventoryBase, IInventoryRestack
	{
		/// <summary>
		/// Register and Unregister adjust m_baseVersion so that this sum rises by exactly one for
		/// each membership change.
		/// </summary>
		public override int Version
		{
			get
			{
				int version = m_baseVersion;
				foreach (Inventory inventory in m_inventories)
					version += inventory.Version;
				return version;
			}
		}

		private int m_baseVersion;

		protected readonly List<Inventory> m_inventories = new List<Inventory>();

		protected InventoryAggregate()
		{
		}

		[Display(27)]
		public ListReader<Inventory> Inventories => m_inventories;

		protected void Register(Inventory inventory)
		{
			// Cancels the newcomer's contribution to the sum: a base of 5 and a child at version
			// 10 give 5 - 10 + 1 = -4, and the sum becomes -4 + 10 = 6.
			m_baseVersion -= inventory.Version;
			m_baseVersion++;
			m_inventories.Add(inventory);
		}

		protected void Unregister(Inventory inventory)
		{
			m_inventories.Remove(inventory);
			// Folds the leaving child's version into the base so that the total does not drop when
			// the child leaves the sum.
			m_baseVersion += inventory.Version;
			m_baseVersion++;
		}

		protected void UnregisterAll()
		{
			foreach (Inventory inventory in m_inventories)
				m_baseVersion += inventory.Version;
			m_baseVersion++;
			m_inventories.Clear();
		}

		/// <summary>
		/// Fills children in list order until amount is reached; context and hintSlotIndex are not
		/// forwarded, and each child gets slot hint 0. The result can be less than amount.
		/// </summary>
		public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex = 0)
		{
			int added = 0;

			for (int i = 0; i < m_inventories.Count && added < amount; i++)
			{
				Inventory inventory = m_inventories[i];
				added += inventory.Add(item, stats, amount - added, 0);
			}

			return added;
		}

		public virtual int AddIntoStacks(GameObject context, ItemDefinition item, PropertySetReader stats, int amount)
		{
			int added = 0;

			for (int i = 0; i < m_inventories.Count && added < amount; i++)
			{
				Inventory inventory = m_inventories[i];
				added += inventory.AddIntoStacks(item, stats, amount - added);
			}

			return added;
		}

		public override bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1)
		{
			// Commits only when CanAdd says the whole batch fits, first without and then with the
			// existing stack space counted; if neither check passes, nothing is added and false is
			// returned.
			if (CanAdd(items, false, amountMultiplier))
			{
				foreach (var item in items)
					Add(context, item.Item, item.Stats, item.Amount * amountMultiplier);
			}
			else if (CanAdd(items, true, amountMultiplier))
			{
				foreach (var item in items)
				{
					int addAmount = item.Amount * amountMultiplier;
					// Whatever did not fit into existing stacks goes through Add.
					addAmount -= AddIntoStacks(context, item.Item, item.Stats, addAmount);
					Add(context, item.Item, item.Stats, addAmount);
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Dry run on a stack copy of each child's EmptySlotCount, spent entry by entry so later
		/// entries cannot reuse slots claimed by earlier ones. An empty batch passes, and with no
		/// children any positive amount fails.
		/// </summary>
		private bool CanAdd(InventoryUniqueList items, bool includeStacks, int amountMultiplier = 1)
		{
			int inventoryCount = m_inventories.Count;

			Span<int> inventoryEmptyCount = stackalloc int[inventoryCount];

			for (int i = 0; i < inventoryCount; i++)
				inventoryEmptyCount[i] = m_inventories[i].EmptySlotCount;

			foreach (var item in items)
			{
				int amountToAdd = item.Amount * amountMultiplier;

				if (includeStacks)
				{
					amountToAdd -= GetStackSpace(item.Item, item.Stats, amountToAdd);
				}

				for (int i = 0; amountToAdd > 0 && i < inventoryCount; i++)
				{
					int space = m_inventories[i].GetSpace(item.Item, item.Stats, int.MaxValue, inventoryEmptyCount[i], amountToAdd);
					// Slots used are space divided by MaxStack, rounded up: a space of 25 with
					// MaxStack 10 takes 3 slots from the child's budget.
					inventoryEmptyCount[i] -= MathUtil.DivByCeil(space, item.Item.MaxStack);
					amountToAdd -= space;
				}

				if (amountToAdd > 0)
				{
					return false;
				}
			}

			return true;
		}

		public override int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amountToRemove, int hintSlotIndex = 0)
		{
			int removed = 0;

			for (int i = 0; i < m_inventories.Count && amountToRemove > removed; i++)
			{
				Inventory inventory = m_inventories[i];
				removed += inventory.Remove(item, stats, amountToRemove - removed, 0);
			}

			return removed;
		}

		public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex)
		{
			int removed = 0;

			for (int i = 0; i < m_inventories.Count && amountToRemove > removed; i++)
			{
				Inventory inventory = m_inventories[i];
				removed += inventory.Remove(item, amountToRemove - removed, 0);
			}

			return removed;
		}

		/// <summary>
		/// The first child with a slot holding the item supplies the stats, which are copied into
		/// resultStats. After that, only items with those stats are removed, from that child and
		/// from later ones. If no child holds the item, resultStats is left untouched and 0 is
		/// returned.
		/// </summary>
		public virtual int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex, PropertySet resultStats)
		{
			bool hasResultStats = false;
			int removed = 0;

			for (int i = 0; i < m_inventories.Count && amountToRemove > removed; i++)
			{
				if (hasResultStats)
				{
					removed += m_inventories[i].Remove(item, resultStats, amountToRemove - removed, 0);
				}
				else
				{
					if (m_inventories[i].TryFindSlot(item, 0, out int slotIndex))
					{
						resultStats.SetStats(m_inventories[i].GetSlot(slotIndex).Stats);
						hasResultStats = true;
						removed += m_inventories[i].Remove(item, resultStats, amountToRemove - removed, slotIndex);
					}
				}
			}

			return removed;
		}

		public override int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount = int.MaxValue)
		{
			int amount = 0;

			for (int i = 0; i < m_inventories.Count && amount < maxRequiredAmount; i++)
			{
				Inventory inventory = m_inventories[i];
				amount += inventory.GetAmount(item, stats, maxRequiredAmount - amount);
			}

			// The clamp keeps the reported amount at or below maxRequiredAmount.
			return math.min(amount, maxRequiredAmount);
		}

		public override int GetAmount(ItemDefinition item, int maxRequiredAmount = int.MaxValue)
		{
			int amount = 0;

			for (int i = 0; i < m_inventories.Count && amount < maxRequiredAmount; i++)
			{
				Inventory inventory = m_inventories[i];
				amount += inventory.GetAmount(item, maxRequiredAmount - amount);
			}

			return math.min(amount, maxRequiredAmount);
		}

		public override int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
		{
			int space = 0;

			for (int i = 0; i < m_inventories.Count && space < maxRequiredSpace; i++)
			{
				Inventory inventory = m_inventories[i];
				space += inventory.GetSpace(item, stats, maxRequiredSpace - space);
			}

			return math.min(space, maxRequiredSpace);
		}

		public int GetStackSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
		{
			int space = 0;

			for (int i = 0; space < maxRequiredSpace && i < m_inventories.Count; i++)
			{
				Inventory inventory = m_inventories[i];
				// Passes zero for the argument that CanAdd fills with the child's remaining
				// empty-slot count, and zero for the argument before it.
				space += inventory.GetSpace(item, stats, 0, 0, maxRequiredSpace - space);
			}

			return math.min(space, maxRequiredSpace);
		}

		public virtual void Restack()
		{
			foreach (Inventory inventory in m_inventories)
				inventory.Restack();
		}
	}

	public static class InventoryAggregateExtensions
	{
		/// <summary>
		/// 15 used slots out of a capacity of 40 gives 0.375; a capacity of zero or less gives 0.
		/// </summary>
		public static float GetUsageLevel(this InventoryAggregate aggregate)
		{
			aggregate.GetUsage(out int usedSlotCount, out int totalCapacity);

			if (totalCapacity <= 0)
				return 0f;

			return (float) usedSlotCount / totalCapacity;
		}

		public static void GetUsage(this InventoryAggregate aggregate, out int usedSlotCount, out int totalCapacity)
		{
			usedSlotCount = 0;
			totalCapacity = 0;

			foreach (Inventory inventory in aggregate.Inventories)
			{
				totalCapacity += inventory.Capacity;
				usedSlotCount += inventory.UsedSlotCount;
			}
		}

		public static bool MoveItemsInto(this InventoryAggregate aggregate, Inventory inventory, bool allowTargetSameGameObject = false)
		{
			bool canTransferAllItemsIn = true;

			foreach (Inventory i in aggregate.Inventories)
			{
				// With allowTargetSameGameObject, only the target itself is skipped; otherwise
				// every member on the aggregate's own GameObject is skipped.
				if (allowTargetSameGameObject ? (i != inventory) : (i.gameObject != aggregate.gameObject))
				{
					i.MoveAllItems(inventory);
					// Stays true only if every member that items were moved from ended up empty;
					// it is also true when no member qualifies.
					canTransferAllItemsIn &= i.UsedSlotCount == 0;
				}
			}

			return canTransferAllItemsIn;
		}

		public static bool MoveItemsOut(this InventoryAggregate aggregate, Inventory inventory, bool allowTargetSameGameObject = false)
		{
			foreach (Inventory i in aggregate.Inventories)
			{
				// Stops as soon as the source inventory is empty.
				if (inventory.UsedSlotCount == 0)
					break;

				if (allowTargetSameGameObject ? (i != inventory) : (i.gameObject != aggregate.gameObject))
				{
					inventory.MoveAllItems(i);
				}
			}

			return inventory.UsedSlotCount == 0;
		}
	}
}

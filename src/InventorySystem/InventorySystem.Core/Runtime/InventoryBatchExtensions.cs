/*
 * Adapts InventoryReader batches to the InventoryUniqueList overloads through one shared static
 * buffer. It also adds single-item batch add and remove that move either the full amount or
 * nothing, and a batch removal that falls back to ignoring stats.
 */
using System;

using UnityEngine;

namespace Rock.InventorySystem
{
	public static class InventoryBatchExtensions
	{
		/// <summary>
		/// Grown on demand to the reader's count and reused by every call.
		/// </summary>
		private static InventoryItem[] m_tmpItems = new InventoryItem[128];

		private static ArrayResult<InventoryItem> GetTemporaryUniqueList(InventoryReader reader, out InventoryUniqueList uniqueList)
		{
			ArrayHelper.EnsureCapacity(ref m_tmpItems, reader.Count);

			uniqueList = InventoryUniqueList.Create(reader, m_tmpItems);

			return new ArrayResult<InventoryItem>(m_tmpItems, uniqueList.Count);
		}

		public static bool CanAdd(this Inventory inventory, InventoryReader items, int itemAmountMultiplier = 1)
		{
			// The list lives in the shared buffer, so it is used inside the using block before the
			// result is disposed.
			using (var result = GetTemporaryUniqueList(items, out InventoryUniqueList uniqueList))
			{
				return inventory.CanAdd(uniqueList, itemAmountMultiplier);
			}
		}

		public static bool AddBatch(this InventoryBase inventory, GameObject context, InventoryReader items, int itemAmountMultiplier = 1)
		{
			using (var result = GetTemporaryUniqueList(items, out InventoryUniqueList uniqueList))
			{
				return inventory.AddBatch(context, uniqueList, itemAmountMultiplier);
			}
		}

		public static bool RemoveBatch(this InventoryBase inventory, GameObject context, InventoryReader items)
		{
			using (var result = GetTemporaryUniqueList(items, out InventoryUniqueList uniqueList))
			{
				return inventory.RemoveBatch(context, uniqueList);
			}
		}

		public static bool Contains(this InventoryBase inventory, InventoryReader items)
		{
			using (var result = GetTemporaryUniqueList(items, out InventoryUniqueList uniqueList))
			{
				return inventory.Contains(uniqueList);
			}
		}

		public static bool AddBatch(this InventoryBase inventory, GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex = 0)
		{
			// A single item needs no space check; success means exactly one item was added.
			if (amount == 1)
			{
				return inventory.Add(context, item, stats, 1, hintSlotIndex) == 1;
			}
			else if (inventory.GetSpace(item, stats, amount) >= amount)
			{
				int added = inventory.Add(context, item, stats, amount, hintSlotIndex);
				if (added == 0)
				{
					return false;
				}

				// GetSpace reported that the full amount fits, so a partial add throws; any items
				// already added stay in the inventory.
				if (added != amount)
				{
					throw new InvalidOperationException(
						"Inventory inconsistency, GetSpace returned true, but Add returned false for same arguments");
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		public static bool RemoveBatch(this InventoryBase inventory, GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex = 0)
		{
			if (amount == 1)
			{
				return inventory.Remove(context, item, stats, 1, hintSlotIndex) == 1;
			}
			else if (inventory.GetAmount(item, stats, amount) >= amount)
			{
				int removed = inventory.Remove(context, item, stats, amount, hintSlotIndex);
				if (removed == 0)
				{
					return false;
				}

				// Same contract as AddBatch, with the check made against GetAmount instead of
				// GetSpace.
				if (removed != amount)
				{
					throw new InvalidOperationException(
						"Inventory inconsistency, Contains returned true, but Remove returned false for same arguments");
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		public static bool RemoveBatchIgnoreStats(this InventoryBase inventoryBase, GameObject context,
			InventoryUniqueList items)
		{
			// All entries are checked by item and amount alone, ignoring stats, before anything is
			// removed.
			foreach (var item in items)
			{
				if (!inventoryBase.Contains(item.Item, item.Amount))
					return false;
			}

			foreach (var item in items)
			{
				// Removes items with the exact stats first, then takes the rest from any stats:
				// needing 5 with 3 matching removes those 3, then 2 more.
				int removed = inventoryBase.Remove(context, item.Item, item.Stats, item.Amount, 0);
				if (removed < item.Amount)
				{
					inventoryBase.Remove(context, item.Item, item.Amount - removed, 0);
				}
			}

			return true;
		}
	}
}

/*
 * Abstract base for inventory components: subclasses supply counting, space, add and remove. On
 * top of these the base builds all-or-nothing batch removal, containment checks and a transfer
 * between two inventories.
 */
using System;

using UnityEngine;

namespace Rock.InventorySystem
{
	public abstract class InventoryBase : MonoBehaviour, IInventory
	{
		public abstract int Version { get; }

		public abstract CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user);

		public abstract int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount = int.MaxValue);

		public abstract int GetAmount(ItemDefinition item, int maxRequiredAmount = int.MaxValue);

		public abstract int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace = int.MaxValue);


		public abstract int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount = 1, int hintSlotIndex = 0);

		public abstract int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amountToRemove, int hintSlotIndex);

		public abstract int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex = 0);



		public abstract bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1);

		public virtual bool RemoveBatch(GameObject context, InventoryUniqueList items)
		{
			// Every entry is checked before any is removed, so a batch that fails removes nothing.
			if (Contains(items))
			{
				foreach (var item in items)
				{
					Remove(context, item.Item, item.Stats, item.Amount, 0);
				}

				return true;
			}

			return false;
		}

		public bool Contains(ItemDefinition item, PropertySetReader stats, int amount)
		{
			// Passing amount as the cap lets GetAmount stop counting once enough has been found.
			return GetAmount(item, stats, amount) >= amount;
		}

		public bool Contains(ItemDefinition item, int amount = 1)
		{
			return GetAmount(item, amount) >= amount;
		}

		public bool Contains(InventoryUniqueList items)
		{
			foreach (var item in items)
			{
				if (!Contains(item.Item, item.Stats, item.Amount))
					return false;
			}

			return true;
		}

		public static int Transfer(InventoryBase source, InventoryBase target, ItemDefinition item, PropertySetReader stats, int amount = 1, int sourceSlotHint = 0, int targetSlotHint = 0)
		{
			// Space is clamped only when the two inventories differ, and only what the source
			// actually removed is added. Asking for 10 with 6 free in the target and 4 held by the
			// source moves 4. Both calls pass a null context.
			if (target != source)
				amount = target.GetSpace(item, stats, amount);
			if (amount > 0)
				amount = source.Remove(null, item, stats, amount, sourceSlotHint);
			if (amount > 0)
				target.Add(null, item, stats, amount, targetSlotHint);

			return amount;
		}
	}
}

/*
 * Works out how much of a required item stack can be drawn from one or several inventories, turns
 * those counts into Progress values, and finds the nearest cargo inventory holding wanted items.
 * Each single-inventory overload wraps its inventory in a one-element span and forwards to the
 * span overload. Every progress path ends in the ref-accumulating CalculateProgress, which asks
 * GetAvailableAmount for the count and adds to running totals that are later passed to
 * Progress.Discrete.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

using InventoryContext = System.ReadOnlySpan<Rock.InventorySystem.InventoryBase>;

public static class ItemHelper
{
	public static int GetAvailableAmount(InventoryItem item, InventoryBase inventory)
	{
		return inventory.GetAmount(item.Item, item.Amount);
	}

	public static int GetAvailableAmount(InventoryItem item, InventoryContext inventories)
	{
		int availableAmount = 0;
		foreach (InventoryBase inventory in inventories)
		{
			// Each inventory is asked only for what is still missing: when 10 are needed and the
			// first inventory yields 4, the second is asked for 6.
			availableAmount += inventory.GetAmount(item.Item, item.Amount - availableAmount);
			
			if (availableAmount > item.Amount)
				break;
		}

		return availableAmount;
	}

	public static bool HasAnyItem(List<ItemDefinition> items, InventoryBase inventory)
	{
		foreach (var item in items)
		{
			if (inventory.GetAmount(item, 1) > 0)
				return true;
		}

		// Reached when the list is empty or no inventory holds any of the items.
		return false;
	}

	public static Progress CalculateProgress(InventoryItem item, InventoryBase inventory)
	{
		// CreateSpan over the parameter gives a one-element span without allocating an array; the
		// span points at the parameter itself, so it is valid only during this call.
		return CalculateProgress(item, (InventoryContext)MemoryMarshal.CreateSpan(ref inventory, 1));
	}

	public static Progress CalculateProgress(this IList<InventoryItem> items, InventoryBase inventory, bool progressByItemType = false)
	{
		return CalculateProgress(items, (InventoryContext)MemoryMarshal.CreateSpan(ref inventory, 1), progressByItemType);
	}

	public static Progress CalculateProgress(InventoryItem item, InventoryContext inventories)
	{
		int amount = 0, totalAmount = 0;
		CalculateProgress(item, inventories, false, ref amount, ref totalAmount);
		return Progress.Discrete(amount, totalAmount);
	}

	public static Progress CalculateProgress(this IList<InventoryItem> items, InventoryContext inventories, bool progressByItemType = false)
	{
		int amount = 0, totalAmount = 0;
		for (int i = 0; i < items.Count; i++)
			CalculateProgress(items[i], inventories, progressByItemType, ref amount, ref totalAmount);
		return Progress.Discrete(amount, totalAmount);
	}

	public static void CalculateProgress(InventoryItem item, InventoryContext inventories, bool progressByItemType, ref int amount, ref int totalAmount)
	{
		int availableAmount = GetAvailableAmount(item, inventories);
		int neededAmount = item.Amount;

		// Example: items needing 5 and 3, with 2 and 3 available, give 5/8 when counting amounts,
		// but 1/2 when progressByItemType counts only fully supplied items.
		totalAmount += progressByItemType ? 1 : neededAmount;
		int providedAmount = Math.Min(neededAmount, availableAmount);
		amount += progressByItemType ?
			availableAmount < neededAmount ? 0 : 1 :
			providedAmount;
	}

	public static bool CalculateProgress(this IList<InventoryItem> items, InventoryBase inventory, ref Progress[] progress)
	{
		return CalculateProgress(items, (InventoryContext)MemoryMarshal.CreateSpan(ref inventory, 1), ref progress);
	}

	public static bool CalculateProgress(this IList<InventoryItem> items, InventoryContext inventories, ref Progress[] progress)
	{
		bool isElementCompleted = true;
		
		// After EnsureCapacity, progress[i] is written for each item index; the result is true
		// only when every element is completed, so an empty list yields true.
		ArrayHelper.EnsureCapacity(ref progress, items.Count);
		for (int i = 0; i < items.Count; i++)
		{
			var element = CalculateProgress(items[i], inventories);
			progress[i] = element;

			if (!element.IsCompleted)
				isElementCompleted = false;
		}
		
		return isElementCompleted;
	}

	public static InventoryBase FindClosestCargo(Cargo cargo, ItemDefinition item, Vector3 closestTo)
	{
		var helper = new ClosestHelper<InventoryBase>(closestTo);

		foreach (var inventory in cargo.Inventories)
		{
			if (helper.CanInclude(inventory) && inventory.Contains(item, 1))
				helper.Include(inventory);
		}

		return helper.Result;
	}

	public static InventoryBase FindClosestCargo(Cargo cargo, List<ItemDefinition> items, Vector3 closestTo)
	{
		var helper = new ClosestHelper<InventoryBase>(closestTo);

		foreach (var inventory in cargo.Inventories)
		{
			if (helper.CanInclude(inventory))
			{
				foreach (var item in items)
				{
					if (inventory.Contains(item, 1))
					{
						helper.Include(inventory);
						// The break keeps an inventory from being included once for each matching
						// item.
						break;
					}
				}
			}
		}

		return helper.Result;
	}
}

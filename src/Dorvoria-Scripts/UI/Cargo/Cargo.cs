/*
 * Combines several inventories into one that can only be read. Amount queries are summed over the
 * registered inventories, while every add, remove, space and transfer call reports that nothing
 * was done. Version is the sum of a private counter and the members' versions, so it changes
 * whenever a member changes and on each registration or removal.
 */
using System;
using System.Collections.Generic;
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Aggregates multiple inventories, grants access to all.
/// </summary>
public class Cargo : InventoryBase
{
	protected readonly List<InventoryBase> m_inventories = new List<InventoryBase>();

	private int m_baseVersion;

	public override int Version
	{
		get
		{
			int version = m_baseVersion;
			foreach (InventoryBase inventory in m_inventories)
			{
				version += inventory.Version;
			}
			return version;
		}
	}

	[Display(30)]
	public ListReader<InventoryBase> Inventories => m_inventories;

	public void Register(InventoryBase inventory)
	{
		// Cancels the new member's version so the total rises by exactly one. Example: base 5 and
		// members 10 give 15; registering an inventory at version 7 makes base -1 and members 17,
		// giving 16.
		m_baseVersion -= inventory.Version;
		m_baseVersion++;
		m_inventories.Add(inventory);
	}

	public void Unregister(InventoryBase inventory)
	{
		// Adds the member's current version back so the total again rises by one: base -1 becomes
		// 7 and members drop to 10, giving 17.
		m_inventories.Remove(inventory);
		m_baseVersion += inventory.Version;
		m_baseVersion++;
	}

	public override int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount = int.MaxValue)
	{
		int amount = 0;
		// Each inventory is asked only for what is still missing, and the loop stops once the cap
		// is reached. With a cap of 10 and members holding 6 and 8, the second is asked for 4.
		// Math.Min keeps a member that returns more than asked from pushing the total past the
		// cap.
		for (int i = 0; i < m_inventories.Count && amount < maxRequiredAmount; i++)
		{
			amount += m_inventories[i].GetAmount(item, stats, maxRequiredAmount - amount);
		}
		return Math.Min(amount, maxRequiredAmount);
	}

	public override int GetAmount(ItemDefinition item, int maxRequiredAmount)
	{
		int amount = 0;
		for (int i = 0; i < m_inventories.Count && amount < maxRequiredAmount; i++)
		{
			amount += m_inventories[i].GetAmount(item, maxRequiredAmount - amount);
		}
		return Math.Min(amount, maxRequiredAmount);
	}

	public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
	{
		return 0;
	}

	public override int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
	{
		return 0;
	}

	public override bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1)
	{
		return false;
	}

	public override int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
	{
		return 0;
	}

	public override int Remove(GameObject context, ItemDefinition item, int amount, int hintSlotIndex)
	{
		return 0;
	}

	public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
	{
		return false;
	}
}

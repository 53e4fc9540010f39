/*
 * Guides moving one of the listed modules: first deconstruct it from the drillship into the
 * player's inventory, then place it on the drillship again. Progress lives in the bytes of the
 * shared quest Stage. Byte 0 holds the phase, and bytes 1 and 2 hold the last seen installed and
 * inventory counts. Each update compares the current counts against them.
 */
using System;
using System.Collections.Generic;
using Rock.World;
using UnityEngine;

public class Q11_RelocateModule : Task, IQuestSkipCondition
{
	/// <summary>
	/// MOVE is both the second phase value and the expected change of one module in each count.
	/// </summary>
	const int MOVE = 1;
	const int STAGE = 0;
	const int INSTALL = 1;
	const int INVENTORY = 2;

	[SerializeField] [NotNull] [Tooltip("Any of the modules to relocate")]
	List<ItemDefinition> m_modules;
	[SerializeField] TaskDescription m_deconstructModule;
	[SerializeField] TaskDescription m_placeModule;

	byte Stage
	{
		get
		{
			return MathUtil.GetByte(QuestBehaviour.Quest.Stage, STAGE);
		}
		set
		{
			QuestBehaviour.Quest.Stage = MathUtil.SetByte(QuestBehaviour.Quest.Stage, STAGE, value);
		}
	}

	byte InstalledCount
	{
		get
		{
			return MathUtil.GetByte(QuestBehaviour.Quest.Stage, INSTALL);
		}
		set
		{
			QuestBehaviour.Quest.Stage = MathUtil.SetByte(QuestBehaviour.Quest.Stage, INSTALL, value);
		}
	}

	byte InventoryCount
	{
		get
		{
			return MathUtil.GetByte(QuestBehaviour.Quest.Stage, INVENTORY);
		}
		set
		{
			QuestBehaviour.Quest.Stage = MathUtil.SetByte(QuestBehaviour.Quest.Stage, INVENTORY, value);
		}
	}

	bool IQuestSkipCondition.SkipCondition()
	{
		if(DorvoriaQuestContext.PlayerBinding.Facility.GridCount >= 2)
		{
			// More than 1 grid, so drillship has inner module(s) anyway
			foreach(var fModule in DorvoriaQuestContext.PlayerBinding.Facility.GetGrid(1).Modules)
			{
				if(fModule.ExteriorDirection == AxisFlags.Back)
				{
					return true;
				}
			}
		}
		return false;
	}

	protected override bool OnUpdateProgress()
	{
		if(Stage == STAGE)
		{
			var installed = ModuleHelper.GetObjectCount(DorvoriaQuestContext.PlayerBinding.DrillshipRuntime, m_modules);
			var inventory = GetModuleCount(DorvoriaQuestContext.PlayerBinding.Inventory, m_modules, out var _);
			// Advances only on a one-module shift, e.g. saved counts of 3 installed and 0 held
			// that are now 2 and 1. If the saved installed count is zero, installed can't equal
			// -1, so it only records.
			if(installed == InstalledCount - MOVE && inventory == InventoryCount + MOVE)
			{
				Stage = MOVE;
				InstalledCount = (byte)installed;
				InventoryCount = (byte)inventory;
				return false;
			}
			// Save intermediate progress
			InstalledCount = (byte)installed;
			InventoryCount = (byte)inventory;
			var module = ModuleHelper.FindModule((Drillship)DorvoriaQuestContext.PlayerBinding.Drillship, m_modules,
				DorvoriaQuestContext.PlayerBinding.Drillship.GetGrid(0).WorldCenter);
			Actions.Add(m_deconstructModule, module.Item, Progress.False, module.netIdentity);
			return false;
		}
		var currentCount = GetModuleCount(DorvoriaQuestContext.PlayerBinding.Inventory, m_modules, out var moduleItem);
		// While the held count stays at or above the saved value the place action keeps showing; a
		// drop below it ends the task.
		if(currentCount >= InventoryCount)
		{
			// Save intermediate progress
			InventoryCount = (byte)currentCount;
			// Assume that outer module was originally placed on first grid
			var grid = DorvoriaQuestContext.PlayerBinding.Drillship.GetGrid(Math.Min(DorvoriaQuestContext.PlayerBinding.Drillship.
				GridCount - 1, 1));
			Actions.Add(m_placeModule, moduleItem, Progress.False, grid.NetworkParent.netIdentity);
			return false;
		}
		return true;
	}

	static int GetModuleCount(Inventory inventory, List<ItemDefinition> modules, out ItemDefinition item)
	{
		item = null;
		var count = 0;
		// Sums every listed module type and reports the first type held, which is the one the
		// place action names.
		foreach(var moduleItem in modules)
		{
			var amount = inventory.GetAmount(moduleItem, int.MaxValue);
			count += amount;
			if(amount > 0 && item == null)
			{
				item = moduleItem;
			}
		}
		return count;
	}
}

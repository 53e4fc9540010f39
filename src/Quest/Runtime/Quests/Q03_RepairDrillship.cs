/*
 * Guides repairing breaches and a missing door on the player's drillship. It counts exterior
 * destroyed modules and asks to produce and take the needed fix items and door module. It then
 * asks to fix the breaches and place the door, returning true only when each task finishes in that
 * order. The skip condition holds once no door is missing and no destroyed module is on any grid.
 */
using System;
using System.Collections.Generic;
using Rock.World;

using UnityEngine;
using UnityEngine.Serialization;

public class Q03_RepairDrillship : Task, IQuestSkipCondition
{
	static List<GridModule> m_tmpDestroyed = new List<GridModule>(32);
	static List<InventoryItem> m_tmpItems = new List<InventoryItem>(2);

	[SerializeField] [NotNull] [Tooltip("Modules which count as door modules, when not found on drillship, first will be built")]
	List<ItemDefinition> m_doorModules;

	[SerializeField] [NotNull] [Tooltip("Modules which count as destroyed modules")]
	List<ItemDefinition> m_destroyedModules;
	[SerializeField] [NotNull] TaskProduce m_taskProduce;
	[SerializeField] [NotNull] TaskTakeItems m_taskTakeItems;
	[SerializeField] [NotNull] TaskFixBreaches m_taskFixBreaches;
	[SerializeField] [NotNull] TaskBuildModules m_taskPlaceModule;

	bool IQuestSkipCondition.SkipCondition()
	{
		return !IsMissingDoor() && !HasBreach();
	}

	protected override bool OnUpdateProgress()
	{
		// GetBreachCount appends to m_tmpDestroyed, so it has to run inside this scope.
		using(m_tmpDestroyed.Temporary())
		using(m_tmpItems.Temporary())
		{
			var missingDoor = IsMissingDoor();
			var breachCount = GetBreachCount();

			// Stage keeps the highest breach count seen, and padding with nulls keeps fixed
			// breaches in the list. For example, stage 3 with one breached module left gives that
			// module plus two nulls.
			QuestBehaviour.Quest.Stage = Math.Max(QuestBehaviour.Quest.Stage, breachCount);
			while(m_tmpDestroyed.Count < QuestBehaviour.Quest.Stage)
			{
				m_tmpDestroyed.Add(null);
			}
			if(breachCount > 0)
			{
				m_tmpItems.Add(new InventoryItem(m_taskFixBreaches.FixBreachItem, breachCount));
			}
			if(missingDoor)
			{
				m_tmpItems.Add(new InventoryItem(m_doorModules[0], 1));
			}

			if(!m_taskProduce.UpdateProgress(m_tmpItems))
			{
				return false;
			}
			if(!m_taskTakeItems.UpdateProgress(m_tmpItems, null))
			{
				return false;
			}
			if(!m_taskFixBreaches.UpdateProgress(m_tmpDestroyed))
			{
				return false;
			}
			if(missingDoor)
			{
				if(!m_taskPlaceModule.UpdateProgress(m_doorModules, 1))
				{
					return false;
				}
			}
			return true;
		}
	}

	int GetBreachCount()
	{
		var breachCount = 0;
		foreach(var module in DorvoriaQuestContext.PlayerBinding.Facility.GetModules())
		{
			if(!module.IsInteriorModule && m_destroyedModules.Contains(module.Item))
			{
				breachCount += module.ModuleCount;
				m_tmpDestroyed.Add(module);
			}
		}
		return breachCount;
	}

	bool HasBreach()
	{
		// Unlike GetBreachCount, this also counts interior modules.
		foreach(var grid in DorvoriaQuestContext.PlayerBinding.Facility.Grids)
		{
			foreach(var module in grid.Modules)
			{
				if(m_destroyedModules.Contains(module.Item))
				{
					return true;
				}
			}
		}
		return false;
	}

	bool IsMissingDoor()
	{
		// An empty door list never counts as missing.
		return m_doorModules.Count > 0 && !DorvoriaQuestContext.PlayerBinding.FacilityRuntime.ObjectItems.ContainsAnyKey(
			m_doorModules.GetEnumerator());
	}
}

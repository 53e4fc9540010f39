/*
 * Guides the player to repair the closest module from a given list. First the repair item must be
 * produced and then taken; only after that does the repair hint appear. If the player binding
 * reports the item as meant for other players, the hint names those players. Otherwise the player
 * must first equip the item. The task completes only when the closest-module helper finds nothing
 * to target.
 */
using System;
using System.Collections.Generic;

using Reactor.Localization.Text;
using Reactor.Quests;

using Rock.Diagnostics;

using UnityEngine;
using UnityEngine.Networking;


/// <summary> Quest task, which tracks repair process of any drillship module. </summary>
public class TaskRepair : TaskScriptList<GridModule>
{
	/// <summary>
	/// Static list shared by all instances and used only inside one Temporary scope.
	/// </summary>
	private static List<InventoryItem> m_tmpItems = new List<InventoryItem>(2);

	[NotNull]
	[SerializeField]
	private ItemDefinition m_repairItem = null;

	[NotNull]
	[SerializeField]
	private TaskDescription m_repairModuleAction = null;

	[NotNull]
	[SerializeField]
	private TaskDescription m_repairModuleOthers = null;

	[NotNull]
	[SerializeField]
	private TaskProduce m_taskProduce = null;

	[NotNull]
	[SerializeField]
	private TaskTakeItems m_taskTakeItems = null;

	[NotNull]
	[SerializeField]
	private TaskEquip m_taskEquip = null;


	protected override bool OnUpdateProgress(in List<GridModule> modules)
	{
		// When the helper finds no module, the task counts as finished.
		if (!ModuleHelper.TryGetClosestModule(modules, Quest.Player.transform.position, out int repairedCount, out GridModule closestModule))
		{
			return true;
		}

		using (m_tmpItems.Temporary())
		{
			// Each step asks for exactly one repair item.
			m_tmpItems.Add(new InventoryItem(m_repairItem, 1));

			if (!m_taskProduce.UpdateProgress(m_tmpItems))
			{
				return false;
			}
			if (!m_taskTakeItems.UpdateProgress(m_tmpItems))
			{
				return false;
			}
			if (DorvoriaQuestContext.PlayerBinding.IsForOthers(m_repairItem, out TaskActionPlayers players))
			{
				// Discrete progress is modules.Count minus the reported count, over modules.Count:
				// with 4 modules and 1 reported, it is 3 of 4.
				Actions.Add(
					m_repairModuleOthers
					, closestModule.Item
					, Progress.Discrete(modules.Count - repairedCount, modules.Count)
					, closestModule.netIdentity
					, players
				);
			}
			else
			{
				// Equipping is required only when the repair is done by the local player.
				if (!m_taskEquip.UpdateProgress(true))
				{
					return false;
				}

				Actions.Add
				(
					m_repairModuleAction
					, closestModule.Item
					, Progress.Discrete(modules.Count - repairedCount, modules.Count)
					, closestModule.netIdentity
				);
			}
		
			// While a module remains, the task stays open after adding a hint.
			return false;
		}
	}
}

/*
 * Guides the player to craft a core, or reports it as done. Public UpdateProgress aborts if a
 * drillship is already owned; otherwise it runs the private pass. That pass completes once the
 * group inventory holds every craft item and fetches the items if facility cargo has them. Failing
 * both, it walks the stored Stage: mine, equip, enter the submarine, then produce and take the
 * items. Stage is persisted, so each update resumes where the last one left off.
 */
using System;
using System.Collections.Generic;
using Rock.World;

using UnityEngine;

public class Q01_CraftCore : Quest
{
	const int PREPARE = 0;
	const int CRAFT = 10;

	[SerializeField] ToolItemDefinition m_pickaxe;
	[SerializeField] [NotNull] [ReorderableList(SingleLine=true)] List<InventoryItem> m_mineItems;
	[SerializeField] [NotNull] [ReorderableList(SingleLine=true)] List<InventoryItem> m_mineIntelItems;
	[SerializeField] [NotNull] [ReorderableList(SingleLine=true)] List<InventoryItem> m_craftItems;
	[SerializeField] [NotNull] TaskDescription m_enterAction;
	[SerializeField] [NotNull] TaskMine m_taskMine;
	[SerializeField] [NotNull] TaskMine m_taskMineIntel;
	[SerializeField] [NotNull] TaskEquip m_taskEquip;
	[SerializeField] [NotNull] TaskProduce m_taskProduce;
	[SerializeField] [NotNull] TaskTakeItems m_taskTakeItems;

	public override QuestState UpdateProgress(bool isActive)
	{
		if(isActive)
		{
			if(DorvoriaQuestContext.PlayerBinding.Drillship != null)
			{
				// Player took over Drillship before crafting. For instance,
				// main quest or special will take over the drillship.
				return QuestState.Aborted;
			}
			if(!UpdateProgress())
			{
				return QuestState.Active;
			}
			return QuestState.Completed;
		}
		else if(DorvoriaQuestContext.PlayerBinding.Drillship != null || HasCore())
		{
			return QuestState.Completed;
		}
		return QuestState.Active;
	}

	bool UpdateProgress()
	{
		// Items already in the group inventory finish the quest at once, whatever the stage.
		if(ItemHelper.CalculateProgress(m_craftItems, DorvoriaQuestContext.PlayerBinding.GroupInventory, false).IsCompleted)
		{
			return true;
		}
		else if(ItemHelper.CalculateProgress(m_craftItems, DorvoriaQuestContext.PlayerBinding.FacilityCargo, false).IsCompleted)
		{
			return m_taskTakeItems.UpdateProgress(m_craftItems, null);
		}
		else if(QuestBehaviour.Quest.Stage == PREPARE)
		{
			// The single | evaluates both mining tasks every update so each can add its action,
			// even while the first is unfinished.
			if(!m_taskMine.UpdateProgress(m_mineItems) | !m_taskMineIntel.UpdateProgress(m_mineIntelItems))
			{
				return false;
			}
			// Equipping is required only when a pickaxe is configured.
			if(m_pickaxe != null && !m_taskEquip.UpdateProgress(false))
			{
				return false;
			}
			if(!DorvoriaQuestContext.PlayerBinding.IsInsideSubmarine)
			{
				Actions.Add(m_enterAction, Progress.False, QuestExtensions.GetMarkerWaypoint(
					DorvoriaQuestContext.SceneBinding.SubmarinePathInside.Waypoints));
				return false;
			}
			// From now on the preparation branch is skipped and progress goes straight to
			// producing and taking.
			QuestBehaviour.Quest.Stage = CRAFT;
		}
		if(!m_taskProduce.UpdateProgress(m_craftItems))
		{
			return false;
		}
		if(!m_taskTakeItems.UpdateProgress(m_craftItems, null))
		{
			return false;
		}
		return true;
	}

	bool HasCore()
	{
		foreach(var item in m_craftItems)
		{
			if(!DorvoriaQuestContext.PlayerBinding.GroupInventory.Contains(item.Item, item.Amount))
			{
				return false;
			}
		}
		return true;
	}

	public override void DebugAutoComplete()
	{
		foreach(var item in m_craftItems)
		{
			var playerAmount = DorvoriaQuestContext.PlayerBinding.GroupInventory.GetAmount(item.Item, item.Amount);
			// Tops up only the shortfall. For example, if 3 are needed and the group holds 1, it
			// adds 2 to the player inventory; if Add accepts fewer than 2, it throws.
			if(playerAmount < item.Amount)
			{
				var remainingAmount = item.Amount - playerAmount;
				var addAmount = DorvoriaQuestContext.PlayerBinding.Inventory.Add(item.Item,
					PropertySetReader.EmptySet, remainingAmount);
				if(addAmount != remainingAmount)
				{
					throw new System.Exception("No space in player inventory to add quest items!");
				}
			}
		}
	}
}

/*
 * Checks that the given items are present in a target inventory and, while they are not, tells the
 * player where to pick each one up. Single items and lists are wrapped into Arguments; the target
 * defaults to the group inventory. A helper fills one progress entry per item index. Each entry
 * then picks a hint: take it from cargo, collect it from a producer or worktable, or fetch it when
 * the producer can't store it.
 */
using System;
using System.Collections.Generic;
using Reactor.Quests;
using Rock.Collections;
using Rock.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Scripting;


/// <summary> Quest task, which tracks item collection process, based on required inventory amount / remaining amount and items availability. </summary>
public class TaskTakeItems : TaskScript<TaskTakeItems.Arguments>
{
	[Serializable]
	public struct Arguments
	{
		public List<InventoryItem> Items;
		public InventoryBase TargetInventory;
	}

	/// <summary>
	/// Passed by ref to the progress helper, and read at each item index, so it must hold at least
	/// as many entries as there are items.
	/// </summary>
	private static Progress[] m_tmpProgress = new Progress[4];
	private static List<InventoryItem> m_tmpArgument = new List<InventoryItem>(1);


	[NotNull]
	[SerializeField]
	private TaskDescription m_takeAction;

	[NotNull]
	[SerializeField]
	private TaskDescription m_takeProducerAction;

	[NotNull]
	[SerializeField]
	private TaskDescription m_takeWorktableAction;

	[NotNull]
	[SerializeField]
	[Tooltip("Is shown when the player needs to take item from factory, which is unable to put the item into drillship storage.")]
	private TaskDescription m_noSpaceAction;


	public bool UpdateProgress(InventoryItem item, InventoryBase targetInventory = null)
	{
		using (m_tmpArgument.Temporary())
		{
			m_tmpArgument.Add(item);
			return UpdateProgress(m_tmpArgument, targetInventory);
		}
	}

	public bool UpdateProgress(List<InventoryItem> items, InventoryBase targetInventory = null)
	{
		Arguments args;
		args.Items = items;
		// With no target given, items must end up in the player's group inventory.
		args.TargetInventory = targetInventory != null ? targetInventory : DorvoriaQuestContext.PlayerBinding.GroupInventory;
		return UpdateProgress(args);	
	}

	protected override bool OnUpdateProgress(in Arguments args)
	{
		var items = args.Items;
		if (!ItemHelper.CalculateProgress(items, args.TargetInventory, ref m_tmpProgress))
		{
			InventoryBase preferredOnlineCargo;
			// Prefers the first wagon's inventory when the facility is a train with wagons.
			// Otherwise it uses the online cargo inventory closest to the player.
			if (DorvoriaQuestContext.PlayerBinding.Facility is TrainWagons wagons 
				&& wagons.WagonCount > 0 && wagons[0].Wagon.TryGetComponentSafe(out InventoryBase singleStorageInventory))
			{
				preferredOnlineCargo = singleStorageInventory;
			}
			else
			{
				preferredOnlineCargo = DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo.Inventories.ClosestTo(Quest.Player.transform.position);
			}

			// Every item gets an action, completed ones included, so the list shows all requested
			// items.
			for (int i = 0; i < items.Count; i++)
			{
				GetDescriptionForItem(items[i], m_tmpProgress[i], preferredOnlineCargo, out TaskDescription action, out NetworkIdentity target);
				Actions.Add(action, items[i].Item, m_tmpProgress[i], target);
			}
			return false;
		}
		return true;
	}

	private void GetDescriptionForItem(InventoryItem item, Progress itemProgress, InventoryBase preferredOnlineCargo, out TaskDescription action, out NetworkIdentity target)
	{
		OnlineCargo onlineCargo = DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo;
		Cargo cargo = DorvoriaQuestContext.PlayerBinding.FacilityCargo;

		target = null;
		// Completed items keep the plain take hint with no target.
		action = m_takeAction;
		if (!itemProgress.IsCompleted)
		{
			// Items available anywhere in online cargo point to the preferred cargo. Otherwise the
			// closest ordinary cargo holding the item is used.
			InventoryBase foundInventory = ItemHelper.GetAvailableAmount(item, onlineCargo) > 0
				? preferredOnlineCargo
				: ItemHelper.FindClosestCargo(cargo, item.Item, Quest.Player.transform.position);

			if (foundInventory != null)
			{
				action = foundInventory.TryCast(out ProducerOutputInventory _) ? m_takeProducerAction : m_takeAction;
				foundInventory.TryGetComponent(out target);
			}
			else if (TryGetProducer(item.Item, out Producer producer))
			{
				if(producer is Worktable)
				{
					action = m_takeWorktableAction;
					producer.TryGetComponent(out target);
				}
				else
				{
					action = m_noSpaceAction;
					preferredOnlineCargo.TryGetComponent(out target);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first producer whose active recipe outputs the item and that has finished a
	/// cycle or stores output.
	/// </summary>
	private bool TryGetProducer(ItemDefinition item, out Producer result)
	{
		foreach(Producer producer in DorvoriaQuestContext.PlayerBinding.FacilityProduction.Producers)
		{
			Recipe activeRecipe = producer.ActiveRecipe;
			if (activeRecipe != null && activeRecipe.Output.Item == item)
			{
				if (producer.Progress >= 1 || producer.StoredItemCount > 0)
				{
					result = producer;
					return true;
				}
			}
		}
		result = null;
		return false;
	}
}

/*
 * Builds one guidance action for getting any of a set of mission modules, checking sources in a
 * fixed priority: the player's inventory, then the group inventory when the module is meant for
 * other players, then drillship cargo, and otherwise a prompt that the modules are missing.
 * HasItem returns the first listed module that the given inventory holds, so list order decides
 * which module the action names.
 */
using Rock.World;

using UnityEngine;
using UnityEngine.Networking;

public abstract class EssentialEventQuest : EventQuest
{
	[SerializeField] [NotNull] TaskDescription m_placeModule;
	[SerializeField] [NotNull] TaskDescription m_placeOthers;
	[SerializeField] [NotNull] TaskDescription m_takeItem;

	public void AddMissionModulesAction(ArrayReader<ItemDefinition> modules, TaskDescription missingDescription)
	{
		if(HasItem(modules, DorvoriaQuestContext.PlayerBinding.Inventory, out var resultItem))
		{
			Actions.Add(m_placeModule, resultItem, Progress.False);
		}
		else if(HasItem(modules, DorvoriaQuestContext.PlayerBinding.GroupInventory, out resultItem)
				&& QuestBindingExtensions.IsForOthers(DorvoriaQuestContext.PlayerBinding, new InventoryItem(resultItem, 1), out
					var players))
		{
			Actions.Add(m_placeOthers, resultItem, Progress.False, null, players);
		}
		else if(HasItem(modules, DorvoriaQuestContext.PlayerBinding.DrillshipCargo, out resultItem))
		{
			var cargo = ItemHelper.FindClosestCargo(DorvoriaQuestContext.PlayerBinding.DrillshipCargo, resultItem,
				QuestBehaviour.Player.transform.position);
			// The action targets the network identity of the cargo that FindClosestCargo picks
			// relative to the player's position.
			Actions.Add(m_takeItem, resultItem, Progress.False,
				(NetworkIdentity)UnityObjectExtensions.TryGetComponentSafe<NetworkIdentity>(cargo));
		}
		else
		{
			// Only the first four modules are shown; At fills absent slots with null, so a
			// two-module list gives two items and two nulls.
			Actions.Add(missingDescription, modules.At(0, null), modules.At(1, null), modules.At(2, null), modules.At(3, null), Progress.False);
		}
	}

	bool HasItem(ArrayReader<ItemDefinition> items, InventoryBase inventory, out ItemDefinition resultItem)
	{
		foreach(var item in items)
		{
			if(inventory.GetAmount(item, 1) > 0)
			{
				resultItem = item;
				return true;
			}
		}
		resultItem = null;
		return false;
	}
}

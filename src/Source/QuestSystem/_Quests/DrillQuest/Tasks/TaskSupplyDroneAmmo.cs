/*
 * Checks the drone of a drillship module and asks the player to refit it with the right weapon and
 * ammo when needed. The facility must be operational first. Only the first facility module that is
 * in the given item list and has a drone is examined, and its state picks one hint. If no such
 * module exists, a no-drones hint is shown.
 */
using System.Collections.Generic;
using System.Linq;
using Rock.Collections;
using Rock.Diagnostics;
using Reactor.Quests;
using UnityEngine;


///<summary> TaskSelection requipes player to check state of the drillship drones and load ammo to them if needed. </summary>
public class TaskSupplyDroneAmmo : TaskScriptList<ItemDefinition>
{
	[NotNull]
	[SerializeField]
	private TaskDescription m_noDrones; 
	[NotNull]
	[SerializeField]
	private TaskDescription m_droneBusy;
	[NotNull]
	[SerializeField]
	private TaskDescription m_droneDeployed;
	[NotNull]
	[SerializeField]
	private TaskDescription m_loadAmmo;
	[NotNull]
	[SerializeField]
	private TaskDescription m_supplyWeapon;

	[NotNull]
	[SerializeField]
	private TaskPlaceItems m_taskPlaceItems = null;

	[HelpBox("Data should contain list of module items, which deploy the drone")]
	protected string Info { get; }


	protected override bool OnUpdateProgress(in List<ItemDefinition> moduleItems)
	{
		if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.FacilityOperational))
		{
			return false;
		}

		// The loop returns on the first matching module, so later drones are never examined.
		foreach(GridModule module in DorvoriaQuestContext.PlayerBinding.Facility.GetModules())
		{
			if(moduleItems.Contains(module.Item)
				&& module.TryGetComponentSafe<HelperTurretDroneModule>(out var turret) 
				&& turret.Drone != null)
			{
				WeaponReloaderAmmo reloader = turret.Drone.Reloader;
				// A reloader with no ammunition types has nothing to supply, so the task succeeds.
				if (reloader.Ammunition.Length == 0)
				{
					// no ammo specified - no task-> no progress, success
					return true;
				}
				ItemDefinition requestedAmmo = reloader.Ammunition[0];
				// Ammo counts both what is loaded and what the reloader's user inventory holds of
				// the first ammunition type. For example, 0 loaded and 5 stored gives 5, which is
				// enough.
				int ammoAmount = reloader.LoadedAmmoAmount;
				if (reloader.UserInventory != null)
				{
					ammoAmount += reloader.UserInventory.GetAmount(requestedAmmo);
				}

				bool hasCorrectWeapon = turret.RequestedDronePrefab.WeaponItem == turret.Drone.WeaponItem;
				bool hasEnoughAmmo = ammoAmount > 0;

				if(hasCorrectWeapon && hasEnoughAmmo)
				{
					return true;
				}
				HelperDrone drone = turret.Drone.Drone;
				// A working drone must come back first, so the hint targets the module rather than
				// the drone.
				if (drone.CurrentState == HelperDroneState.Working)
				{
					Actions.Add(m_droneDeployed, drone.Item, Progress.Binary(false), module.netIdentity);
					return false;
				}
				// Any state other than Docking or Working shows the drone's travel progress as it
				// returns.
				if (drone.CurrentState != HelperDroneState.Docking)
				{
					Actions.Add(m_droneBusy, drone.Item, Progress.Continuous(drone.GetTravelProgress(out float _, true)), drone.netIdentity);
					return false;
				}
				// A wrong weapon is handled before ammo, and the player is asked to place one of
				// the requested weapon.
				if (turret.RequestedDronePrefab.WeaponItem != turret.Drone.WeaponItem)
				{
					Actions.Add(m_supplyWeapon, turret.RequestedWeapon, Progress.Binary(false), drone.netIdentity);
					m_taskPlaceItems.UpdateProgress(new InventoryItem(turret.RequestedWeapon, 1));
					return false;
				}
				if (ammoAmount == 0)
				{
					Actions.Add(m_loadAmmo, requestedAmmo, drone.Item, Progress.Binary(ammoAmount > 0));
					m_taskPlaceItems.UpdateProgress(new InventoryItem(requestedAmmo, 1));
					return false;
				}
				return true;
			}
		}

		// The first configured module item names the missing drone in the hint.
		Actions.Add(m_noDrones, moduleItems[0], Progress.False);
		return false;
	}
}

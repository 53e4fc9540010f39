/*
 * Weapon-slot panel inventory that blocks edits unless
 * HelperTurretDroneModule.CanChangeRequestedWeapon holds, meaning there is no drone or the drone
 * is Ready. Whenever an edit changes Version, it notifies the module, which then runs PrepareDrone
 * to swap to the newly requested weapon.
 */
using UnityEngine;

/// <summary>
/// Prevent inventory modification when drone swap is in process. Store requested weapon.
/// </summary>
public class ItemDisplayPanelInventoryTurretDrone : ItemDisplayPanelInventory
{
	[SerializeField, NotNull]
	private HelperTurretDroneModule m_turretModule;

	public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
	{
		if (!m_turretModule.CanChangeRequestedWeapon)
		{
			// Zero means nothing was added or removed, so the slot keeps its weapon while the
			// drone is not Ready.
			return 0;
		}
		int version = Version;
		return HasChanged(version, base.Add(context, item, stats, amount, hintSlotIndex));
	}

	public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex)
	{
		if (!m_turretModule.CanChangeRequestedWeapon)
		{
			return 0;
		}
		int version = Version;
		return HasChanged(version, base.Remove(context, item, amountToRemove, hintSlotIndex));
	}

	private int HasChanged(int originalVersion, int resultValue)
	{
		if (Version != originalVersion)
		{
			m_turretModule.OnRequestedWeaponChanged();
		}
		return resultValue;
	}
}

/*
 * Holds the references a turret helper drone needs, which are its drone, weapon item, turret,
 * inventory and ammo reloader, and exposes them read-only. HelperTurretDroneModule reads them to
 * pick the prefab for a weapon, unload cargo when swapping drones, and preload ammo.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityObject = UnityEngine.Object;

/// <summary>
/// Various methods used by helper drone turret UI.
/// </summary>
public class HelperTurretDrone : MonoBehaviour
{
	[SerializeField, NotNull]
	private HelperDrone m_drone;

	[SerializeField, NotNull]
	private ItemDefinition m_weaponItem;

	[SerializeField, NotNull]
	private Turret m_turret;

	[SerializeField, NotNull]
	private Inventory m_inventory;

	[SerializeField, NotNull]
	private WeaponReloaderAmmo m_reloader;

	[SerializeField]
	[Tooltip("Amount of ammo to load into the drone before deploying it")]
	private int m_preloadAmmoAmount = 10;

	public HelperDrone Drone => m_drone;
	public ItemDefinition WeaponItem => m_weaponItem;
	public Turret Turret => m_turret;
	public Inventory Inventory => m_inventory;
	public WeaponReloaderAmmo Reloader => m_reloader;
	public int PreloadAmmoAmount => m_preloadAmmoAmount;

	public bool HasAmmo => !m_turret.IsOutOfAmmo;

	private void Reset()
	{
		TryGetComponent(out m_drone);
		TryGetComponent(out m_turret);
		TryGetComponent(out m_inventory);
		// The reloader may sit on a child object, so it is searched below the drone rather than on
		// the same object.
		gameObject.TryGetComponentInChildren(out m_reloader);
	}
}

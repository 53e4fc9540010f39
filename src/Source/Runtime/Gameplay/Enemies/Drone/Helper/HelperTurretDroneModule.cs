using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityObject = UnityEngine.Object;

public class HelperTurretDroneModule : NetworkBehaviour, IRemoveCondition, IPersistentBehaviour<DataTurretDroneModule>, IPersistentSaveCondition
{
	[SerializeField, NotNull]
	[Tooltip("Notification displayed to player when object cannot be removed")]
	private HudNotification m_notification;

	[SerializeField, NotNull]
	private HelperDroneModule m_module;

	[SerializeField, NotNull]
	private ItemDisplayPanel m_displayPanel;

	[SerializeField, NotNull]
	private DroneWeaponItemFilter m_filter;

	[SerializeField, NotNull]
	private HelperTurretDrone m_defaultDronePrefab;

	[SerializeField, NotNull]
	private OnlineCargoConnector m_onlineCargo;

	private int m_cargoVersion;
	private Action<HelperDrone> m_droneStateChanged;

	private HelperTurretDrone m_requestedDronePrefab;
	private HelperTurretDrone m_turretDrone;

	private int m_preloadStackCountOverride = -1;

	[Validate("DisplayPanel.Filter must match HelperTurretDroneModule.Filter")]
	protected bool ValidateTurretFilter => m_displayPanel == null || m_displayPanel.Filter == m_filter;

	[Validate("Helper drone must have HelperTurretDrone component")]
	protected bool ValidateTurretDrone => m_module.Ui.Manufacturing.Prefab.TryGetComponent(out HelperTurretDrone _);

	public HelperDroneModule Module => m_module;
	public HelperTurretDrone Drone => m_module.Drone.TryCacheComponentSafe(ref m_turretDrone) ? m_turretDrone : null;
	public ItemDefinition DefaultWeapon => m_defaultDronePrefab.WeaponItem;
	public ItemDefinition RequestedWeapon
	{
		get
		{
			ItemDefinition weapon = m_displayPanel[0];
			return weapon != null ? weapon : m_defaultDronePrefab.WeaponItem;
		}
	}
	public HelperTurretDrone RequestedDronePrefab
	{
		get
		{
			ItemDefinition weapon = RequestedWeapon;
			if (m_requestedDronePrefab == null || m_requestedDronePrefab.WeaponItem != weapon)
			{
				m_requestedDronePrefab = GetPrefab(weapon);
			}
			return m_requestedDronePrefab;
		}
	}
	public int PreloadStackCountOverride => m_preloadStackCountOverride;
	public bool CanChangeRequestedWeapon => m_module.Drone == null || m_module.Drone.CurrentState == HelperDroneState.Ready;
	public bool IsMissingWeapon => m_turretDrone != null && m_turretDrone.Drone.CurrentState == HelperDroneState.Ready && m_turretDrone.WeaponItem != RequestedWeapon;

	private void Awake()
	{
		m_droneStateChanged = drone => OnDroneStateChanged();
		m_module.DroneStateChanged += m_droneStateChanged;
	}

	private void OnDestroy()
	{
		m_module.DroneStateChanged -= m_droneStateChanged;
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		// we must send it every frame to the client, because we store the first value -1 as empty,
		// so we cannot write a zero which would not get send to the client
		writer.WritePackedUInt32((uint)(m_preloadStackCountOverride + 1));
		return true;
	}

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_preloadStackCountOverride = (int)reader.ReadPackedUInt32() - 1;
    }

	private void Update()
	{
		if (NetworkServer.active)
		{
            // drone has changed out of our control (for example destroyed and replaced with new one)
            // or weapon slot has changed
			if (m_turretDrone != null && m_turretDrone.Drone.CurrentState == HelperDroneState.Ready)
			{
                // check every x frames, if every frame, then we might run this code in invalid state,
                // because is can take more several frames for state to change to non-ready
                if (Time.frameCount % 60 == (uint)GetHashCode() % 60)
				{
					if (m_turretDrone.WeaponItem != RequestedWeapon || m_turretDrone.Reloader.LoadedAmmoAmount == 0)
					{
						if (HasCargoChanged(ref m_cargoVersion))
						{
							// drone isn't missing, but needs to be replaced
							EquipDrone();
						}
					}
				}
            }
        }
	}

	public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
	{
		// allow server to send command to itself (via command calls manually)
		// clients send themselves
		return true;
	}

	public void SetPreloadStackCount(int stackCount)
	{
		m_cmdSetPreloadStackCount.CallCommand(this, stackCount);
	}

	private static readonly CommandCall<HelperTurretDroneModule, int> m_cmdSetPreloadStackCount = new CommandCall<HelperTurretDroneModule, int>((comp, data) => comp.OnCmdSetPreloadStackCount(data));

	private void OnCmdSetPreloadStackCount(int data)
	{
		m_preloadStackCountOverride = data;
		SetDirtyBit(uint.MaxValue);
	}

	public void OnRequestedWeaponChanged()
	{
		// manual trigger because we don't need to call PrepareDrone every frame when weapon slot changes
		PrepareDrone();
	}

	public bool PrepareDrone()
	{
		return NetworkServer.active && (m_turretDrone != null && m_turretDrone.Drone.CurrentState == HelperDroneState.Ready) && EquipDrone();
	}

	private void OnDroneStateChanged()
	{
		// spawned/destroyed
		m_module.Drone.TryCacheComponentSafe(ref m_turretDrone);

		// prepare on spawn & after recycling (to allow for weapon change in ready state)
		PrepareDrone();
	}

	private bool HasCargoChanged(ref int version)
	{
		int current = m_onlineCargo.OnlineCargo.Version;
		bool same = current == version;
		version = current;
		return !same;
	}

    /// <summary>
    /// Great method that can handle a lot of different transitions. Should be used in update loop.
    /// </summary>
    private bool EquipDrone()
	{
		if (!SwapDrone(RequestedDronePrefab))
		{
			SwapDrone(m_defaultDronePrefab);
			return false;
		}
		AmmoDefinition[] ammo = m_turretDrone.Reloader.Definition.Ammunition;
		Inventory droneCargo = m_turretDrone.Inventory;

		// drone is empty or is processing items in this step

		// we always unload everything
		// this way when player picks up previous drone, ammo is returned to player cargo as well
		droneCargo.MoveAllItems(gameObject, m_onlineCargo.OnlineCargo);

		// load ammo
		// first try the cheap to access inventory (cause we just added them from reloader)
		int limit = Mathf.Max(1, GetPreloadAmmoAmount(m_turretDrone));
		int amountTotal = 0;
		foreach (AmmoDefinition entry in ammo.Reverse())
		{
			amountTotal += droneCargo.GetAmount(entry, limit - amountTotal);
			if (amountTotal < limit)
			{
				int desiredAmount = limit - amountTotal;
				desiredAmount = Math.Min(desiredAmount, droneCargo.GetSpace(entry, PropertySetReader.EmptySet, desiredAmount));

				// now transfer ammo directly between cargos without intermediate action
				desiredAmount = m_onlineCargo.OnlineCargo.Remove(gameObject, entry, desiredAmount);
				droneCargo.Add(entry, PropertySetReader.EmptySet, desiredAmount);

				amountTotal += desiredAmount;
			}
			if (amountTotal >= limit)
			{
				break;
			}
		}
		if (amountTotal > 0)
		{
			// now load the ammo into drone turret
			foreach (ItemDefinition entry in m_turretDrone.Reloader.Ammunition.Reverse())
			{
				if (m_turretDrone.Reloader.LoadAmmo(m_turretDrone.Inventory, entry, int.MaxValue))
				{
					break;
				}
			}
		}

		// is everything loaded?
		// (otherwise drone should be sent back to station)
		return amountTotal > 0;
	}

	private bool SwapDrone(HelperTurretDrone requestedDronePrefab)
	{
		if ((m_turretDrone != null && m_turretDrone.WeaponItem == requestedDronePrefab.WeaponItem))
		{
			// already has correct weapon
			return true;
		}
		if (requestedDronePrefab.WeaponItem != DefaultWeapon)
		{
			// check if player has required weapon item
			// if drone wants something other than fists, charge player
			if (m_onlineCargo.OnlineCargo.Remove(gameObject, requestedDronePrefab.WeaponItem, 1) == 0)
			{
				return false;
			}
		}

		// remove the old one, instantiate the new one
		HelperTurretDrone oldDrone = m_turretDrone;
		m_module.SetDrone(UnityObject.Instantiate(requestedDronePrefab.Drone, m_module.Pivot.position, m_module.Pivot.rotation, m_module.Pivot));
		m_module.Drone.TryCacheComponentSafe(ref m_turretDrone);

		if (oldDrone != null)
		{
			// drone exists, and we need to unload its contents, so they don't get destroyed with the old drone
			// weapon
			if (!UnloadWeapon(oldDrone))
			{
				// it should never happen due to the previous check, but just in case
				m_turretDrone.Inventory.Add(oldDrone.WeaponItem, PropertySetReader.EmptySet, 1);
			}

			// ammo and rest of the inventory
			oldDrone.Reloader.UnloadAmmo();
			if (!UnloadInventory(oldDrone))
			{
				// cargo is full or any other error occured, just throw it there
				oldDrone.Inventory.MoveAllItems(m_turretDrone.Inventory);
			}

			// bye bye
			Destroy(oldDrone.gameObject);
		}

		return true;
	}

	private HelperTurretDrone GetPrefab(ItemDefinition weapon)
	{
		if (weapon == m_defaultDronePrefab.WeaponItem)
		{
			return m_defaultDronePrefab;
		}
		if (!m_filter.TryGetPrefab(weapon, out HelperTurretDrone prefab))
		{
			Debug.LogError($"Drone prefab not found for weapon {weapon}", this);
			return m_defaultDronePrefab;
		}
		return prefab;
	}

	public int GetPreloadAmmoAmount(HelperTurretDrone drone)
	{
		if (m_preloadStackCountOverride > 0)
		{
			// ammo is one item with max ammo, stack count is multiplier of max value
			if (drone.Reloader.Ammunition.Length > 0)
			{
				return m_preloadStackCountOverride * drone.Reloader.Ammunition[drone.Reloader.Ammunition.Length - 1].MaxStack;
			}
			return 0;
		}
		return drone.PreloadAmmoAmount;
	}

	private bool HasAmmoInCargo(HelperTurretDrone drone)
	{
		OnlineCargo cargo = m_onlineCargo.OnlineCargo;
		ItemDefinition[] ammo = drone.Reloader.Definition.Ammunition;
		return cargo.ContainsAny(ammo);
	}

	private bool UnloadInventory(HelperTurretDrone drone)
	{
		return drone.Inventory.MoveAllItems(gameObject, m_onlineCargo.OnlineCargo);
	}

	private bool UnloadWeapon(HelperTurretDrone drone)
	{
		// ignore if weapon is default fists
		return drone.WeaponItem == m_defaultDronePrefab.WeaponItem || m_onlineCargo.OnlineCargo.Add(gameObject, drone.WeaponItem, PropertySetReader.EmptySet, 1) > 0;
	}

	bool IRemoveCondition.Evaluate(GameObject player, out string errorNotificationId)
	{
		if (m_turretDrone == null || !m_turretDrone.Drone.AtModule)
		{
			errorNotificationId = null;
			return true;
		}
		if (SwapDrone(m_defaultDronePrefab) && m_turretDrone.Reloader.UnloadAmmo() && UnloadInventory(m_turretDrone))
		{
			// immediatelly destroy drone, so turret doesn't fire anymore
			DestroyImmediate(m_turretDrone.gameObject);
			m_module.SetDrone(null);

			errorNotificationId = null;
			return true;
		}
		errorNotificationId = m_notification.name;
		return false;
	}

	#region IPersistent

	bool IPersistentSaveCondition.ShouldSave()
	{
		return m_preloadStackCountOverride > 0;
	}

	void IPersistentBehaviourBase<DataTurretDroneModule>.Save(DataTurretDroneModule data)
	{
		data.PreloadStackCountOverride = m_preloadStackCountOverride;
	}

	void IPersistentBehaviour<DataTurretDroneModule>.Load(DataTurretDroneModule data)
	{
		m_preloadStackCountOverride = data.PreloadStackCountOverride;
	}

	#endregion IPersistent
}

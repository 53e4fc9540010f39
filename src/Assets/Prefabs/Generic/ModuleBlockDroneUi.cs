/*
 * Drives a drone module's UI block. OnEnable pulls the shared module UI, the return action and the
 * type-specific custom UI from the DrillshipDroneView. It then reveals the menu with either turret
 * ammo widgets or a mining ore icon, depending on which custom UI the view carries. Update
 * refreshes those widgets each frame, along with the return button and the movement state icon.
 * OnDisable drops the cached references and hides every optional widget, so the next enable starts
 * from a hidden state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModuleBlockDroneUi : ModuleBlockUi
{
	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private GameObject m_menu;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private TextMeshProUGUI m_droneAmmoCount;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Image m_droneTurretAmmoIcon;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Image m_droneMinningOreIcon;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Image m_droneMoveStateIcon;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Selectable m_returnButton;

	private ActiveUsers m_activeUser;

	private HelperDroneModuleTurretUi m_turretUi;

	private HelperDroneModuleUi m_moduleUi;

	private MiningDroneModuleUi m_miningUi;

	private ActiveUsersCustomAction m_returnAction;

	/// <summary>
	/// DrillshipModuleView.ValidatePrefab reads this, so an override prefab holding this block
	/// fails validation on a view that is not a drone view, which the cast in OnEnable relies on.
	/// </summary>
	public override Type RequiredViewComponent => typeof(DrillshipDroneView);

	private void OnEnable()
	{
		m_activeUser = Module.ActiveUsers;
		DrillshipDroneView drillshipDroneView = (DrillshipDroneView)Module;
		m_moduleUi = drillshipDroneView.DroneModuleUi;
		// Each `as` cast yields null when the custom UI is unset or of the other type, and that
		// null decides which branch below runs.
		m_turretUi = drillshipDroneView.DroneCustomUi as HelperDroneModuleTurretUi;
		m_miningUi = drillshipDroneView.DroneCustomUi as MiningDroneModuleUi;
		m_returnAction = drillshipDroneView.ReturnDroneAction;
		// Turret is tested first, so if both casts succeed, only the turret widgets are shown.
		if ((bool)m_turretUi)
		{
			m_menu.SetActive(value: true);
			m_droneTurretAmmoIcon.gameObject.SetActive(value: true);
			m_droneAmmoCount.gameObject.SetActive(value: true);
		}
		else if ((bool)m_miningUi)
		{
			m_menu.SetActive(value: true);
			m_droneMinningOreIcon.gameObject.SetActive(value: true);
		}
	}

	private void OnDisable()
	{
		m_moduleUi = null;
		m_turretUi = null;
		m_miningUi = null;
		m_returnAction = null;
		m_menu.SetActive(value: false);
		m_droneAmmoCount.gameObject.SetActive(value: false);
		m_droneTurretAmmoIcon.gameObject.SetActive(value: false);
		m_droneMinningOreIcon.gameObject.SetActive(value: false);
	}

	private void Update()
	{
		if ((bool)m_turretUi)
		{
			m_droneTurretAmmoIcon.sprite = m_turretUi.TurretModule.RequestedWeapon.Icon;
			if ((bool)m_turretUi.TurretModule.Drone && (bool)m_turretUi.TurretModule.Drone.Reloader.LoadedAmmoItem)
			{
				// The count adds the loaded ammo item's stock in the drone inventory to the rounds
				// already loaded, e.g. 20 in inventory and 5 loaded shows 25.
				m_droneAmmoCount.SetTextValue(m_turretUi.TurretModule.Drone.Inventory.GetAmount(m_turretUi.TurretModule.Drone.Reloader.LoadedAmmoItem) + m_turretUi.TurretModule.Drone.Reloader.LoadedAmmoAmount);
			}
			else
			{
				// Shows zero when there is no drone or nothing is loaded.
				m_droneAmmoCount.SetTextValue(0);
			}
		}
		else if ((bool)m_miningUi)
		{
			m_droneMinningOreIcon.overrideSprite = m_miningUi.MiningModule.FirstOreIcon;
		}
		// Return is offered only while the drone exists and has a destination.
		m_returnButton.interactable = (bool)m_moduleUi.Module.Drone && m_moduleUi.Module.Drone.HasDestination;
		m_droneMoveStateIcon.sprite = m_moduleUi.StateIcon;
	}

	public void ToggleMenu()
	{
		// Passes the local player to the module's ActiveUsers Use call.
		m_activeUser.Use(Player.Local);
	}

	public void ReturnDrone()
	{
		// Only the first action of the return custom action is used.
		m_returnAction.Actions[0].Use(Player.Local);
	}
}

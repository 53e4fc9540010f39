/*
 * Extends the module view with the drone's shared module UI, its return action and an optional
 * type-specific custom UI, all exposed read-only for ModuleBlockDroneUi. Reset fills the first two
 * from components on the same GameObject, while the custom UI is left to be assigned in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrillshipDroneView : DrillshipModuleView
{
	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private HelperDroneModuleUi m_droneModuleUi;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private ActiveUsersCustomAction m_returnDroneAction;

	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Custom UI for specific drone modules, either HelperDroneModuleTurretUi or MiningDroneModuleUi")]
	private MonoBehaviour m_droneCustomUi;

	public HelperDroneModuleUi DroneModuleUi => m_droneModuleUi;

	public ActiveUsersCustomAction ReturnDroneAction => m_returnDroneAction;

	public MonoBehaviour DroneCustomUi => m_droneCustomUi;

	public override void Reset()
	{
		base.Reset();
		TryGetComponent<HelperDroneModuleUi>(out m_droneModuleUi);
		TryGetComponent<ActiveUsersCustomAction>(out m_returnDroneAction);
	}
}

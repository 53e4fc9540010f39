/*
 * Extends the module view with the turret, an optional setting level and an optional custom
 * action, all exposed read-only. Reset takes the turret and custom action from the same GameObject
 * and searches this object and its children, inactive ones included, for the setting level.
 */
using UnityEngine;

public class DrillshipTurretView : DrillshipModuleView
{
	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Turret m_turret;

	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Setting level for tesla turrets or other")]
	private NetworkSettingLevel m_settingLevel;

	[OptionalAttribute]
	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Custom action, used for tesla turret level settings")]
	private ActiveUsersCustomAction m_customAction;

	public Turret Turret => m_turret;

	public NetworkSettingLevel SettingLevel => m_settingLevel;

	public ActiveUsersCustomAction CustomAction => m_customAction;

	public override void Reset()
	{
		base.Reset();
		TryGetComponent<Turret>(out m_turret);
		TryGetComponent<ActiveUsersCustomAction>(out m_customAction);
		// Including inactive objects lets a setting level on a hidden child still be found when
		// the component is reset.
		m_settingLevel = GetComponentInChildren<NetworkSettingLevel>(includeInactive: true);
	}
}

/*
 * Base for usable healing devices. One static table of use conditions and a single Refill action
 * is shared by all instances and bound to each one through Actions. The IUseComponent entry points
 * reach that action by its name. Subclasses supply the refill check and its effect. The base
 * supplies the charge device, the crew lookup and the refill amount formula.
 */
using UnityEngine;

public abstract class HealingDeviceBase : NetworkActionBehaviour, IUseComponent
{
	public static readonly string RefillActionName;

	private static UseConditionList<HealingDeviceBase> m_conditions;

	private static UseActionList<HealingDeviceBase> m_actions;

	[NotNull]
	[SerializeField]
	private ChargeDevice m_chargeDevice;

	[SerializeField]
	[Range(0f, 1f)]
	[Tooltip("Percentage of stat to refill")]
	private float m_percentageRefill = 1f;

	[SerializeField]
	[Tooltip("Absolute amount of HP to refill")]
	private float m_absoluteRefill;

	[SerializeField]
	private HudNotification m_cannotRefillEmpty;

	[SerializeField]
	private HudNotification m_cannotRefillAlreadyFull;

	private TrainCrew m_crew;

	public ChargeDevice ChargeDevice => m_chargeDevice;

	public override UseActionList Actions => m_actions.With(this);

	GameObject IUseComponent.Highlight => base.gameObject;

	/// <summary>
	/// Runs once for all instances. Each condition receives the device as x and plays a HUD
	/// notification when it fails. Access passes when no TrainCrew parent was found.
	/// </summary>
	static HealingDeviceBase()
	{
		RefillActionName = "Refill";
		UseConditionList<HealingDeviceBase> useConditionList = new UseConditionList<HealingDeviceBase>();
		useConditionList.Add(UseConditions.IsNear(8f));
		useConditionList.Add("HasAccess", UseConditionMode.Access, (HealingDeviceBase x) => x.m_crew == null || x.m_crew.CanUse(CurrentUserContext.Current), delegate
		{
			HudNotifications.Add("CannotUseNoAccess");
		});
		useConditionList.Add("HasCharge", UseConditionMode.Access, (HealingDeviceBase x) => x.m_chargeDevice.ChargeCount > 0, delegate(HealingDeviceBase x)
		{
			HudNotificationExtensions.PlayIfNotPlayingNullable(x.m_cannotRefillEmpty);
		});
		useConditionList.Add("CanRefill", UseConditionMode.Access, (HealingDeviceBase x) => x.CanRefill(CurrentUserContext.Current), delegate(HealingDeviceBase x)
		{
			HudNotificationExtensions.PlayIfNotPlayingNullable(x.m_cannotRefillAlreadyFull);
		});
		m_conditions = useConditionList;
		m_actions = new UseActionList<HealingDeviceBase>
		{
			{
				RefillActionName,
				m_conditions,
				delegate(HealingDeviceBase s)
				{
					s.Refill(CurrentUserContext.Current);
				}
			}
		};
	}

	protected abstract void Refill(GameObject user);

	protected abstract bool CanRefill(GameObject user);

	protected virtual void Awake()
	{
		// This is null when the device sits outside any crew, and the HasAccess condition then
		// allows every user.
		m_crew = GetComponentInParent<TrainCrew>();
	}

	/// <summary>
	/// Adds the percentage refill and the absolute amount scaled by maxHp. For example, level 0.4
	/// with 25% and 20 HP on a max of 100 gives 0.4 + 0.25 + 0.2 = 0.85.
	/// </summary>
	public float CalculateLevel(float level, float maxHp)
	{
		return level + m_percentageRefill + m_absoluteRefill / maxHp;
	}

	UseState IUseComponent.GetState(GameObject user)
	{
		return Actions.GetState(RefillActionName, user);
	}

	void IUseComponent.Use(GameObject user)
	{
		Actions.Use(RefillActionName, user);
	}
}

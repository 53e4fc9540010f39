/*
 * Resolves which drillship and runtime a drillship screen shows, and toggles a no-drillship panel.
 * A DrillshipScreen found on the use context comes first; otherwise the user's crew member's
 * primary drillship is used; otherwise both are cleared. The -1 execution order runs it before
 * scripts with the default order, so they read values already updated this frame.
 */
using UnityEngine;

[UnityEngine.DefaultExecutionOrder(-1)]
public class DrillshipScreenUiContext : UiContext
{
	private DrillshipScreen m_device;

	private TrainCrewMember m_crewMember;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Will be activated when the drillship is destroyed or does not exist.")]
	private GameObject m_noDrillship;

	private TrainWagons m_drillship;

	private TrainRuntime m_runtime;

	public TrainWagons Drillship => m_drillship;

	public TrainRuntime Runtime => m_runtime;

	private void OnEnable()
	{
		m_noDrillship.SetActive(value: false);
	}

	private void Update()
	{
		// Without a context, the lookup is repeated every frame; with one, it runs only in
		// SetContext.
		if ((object)Context == null)
		{
			UpdateDrillship();
		}
		UpdateUi();
	}

	public override void SetContext(UseContext context)
	{
		base.SetContext(context);
		UpdateDrillship();
		UpdateUi();
	}

	private void UpdateUi()
	{
		// The panel shows when there is no drillship, it has no wagons, or its core cannot be
		// remote controlled.
		m_noDrillship.SetActive(m_drillship == null || m_drillship.WagonCount == 0 || !m_drillship.Core.CanBeRemoteControlled);
	}

	private void UpdateDrillship()
	{
		// A screen device on the context takes precedence over the user's crew member.
		if (UnityObjectExtensions.TryCacheComponentSafe(Context, ref m_device))
		{
			m_drillship = m_device.Drillship;
			m_runtime = m_device.Runtime;
		}
		else if (UnityObjectExtensions.TryCacheComponentSafe(base.User, ref m_crewMember))
		{
			// On the crew path, the runtime is looked up on the drillship's own object.
			UnityObjectExtensions.TryCacheComponentSafe(m_crewMember.PrimaryDrillship, ref m_drillship);
			UnityObjectExtensions.TryCacheComponentSafe(m_drillship, ref m_runtime);
		}
		else
		{
			m_drillship = null;
			m_runtime = null;
		}
	}
}

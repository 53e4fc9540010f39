/*
 * Turns the hunt director and the work director on or off depending on whether this area is
 * active. The area is active when the player drillship is on one of its landing sites, when there
 * is no drillship and this is the default area, or when any player is inside the zone. Start
 * subscribes to the hunt and game-state events only on the server, where it also runs one check
 * and, if there is a zone, a repeating check. Awake has to build the handlers first.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class MissionAreaController : MonoBehaviour
{
	[NotNull, SerializeField, Tooltip("Area is active when player drillship is on these landing sites")]
	private LandingSite[] m_landingSites = EmptyArray<LandingSite>.Value;
	
	[SerializeField, Tooltip("Area is active when any player is in the zone (even when drillship is not on landing sites)")]
	private Zone m_zone;

	[SerializeField]
	private GameObject m_workMissionDirector;

	[SerializeField]
	private GameObject m_huntMissionDirector;

	[FormerlySerializedAs("m_defaultWorkMission"), SerializeField, Tooltip("When player has no drillship, it's assumed he's in default area")]
	private bool m_isDefaultArea;

	private bool m_isActive;

	public GameObject HuntDirector => m_huntMissionDirector;

	public GameObject WorkDirector => m_workMissionDirector;

	[DisplayPlay]
	public bool IsActive => m_isActive;

	[DisplayPlay]
	protected bool HasDrillship => GlobalGameState.LastState.PlayerDrillship != null && ArrayHelper.Contains(m_landingSites, GlobalGameState.LastState.PlayerDrillship.Location);

	[Validate("At least one director must be assigned")]
	protected bool ValidateDirectors => m_workMissionDirector != null || m_huntMissionDirector != null;

	private Action<CogHunt, bool> m_onHuntChanged;
	private GlobalGameState.ChangedDelegate m_onGameStateChanged;

	[HelpBox(MessageType = HelpBoxMessageType.Info)]
	protected string InfoBox
	{
		get
		{
			if (m_workMissionDirector != null && m_workMissionDirector == m_huntMissionDirector)
			{
				return "Work and Hunt directors are same object, it will be active when player is in the area, ignoring the hunt";
			}
			return null;
		}
	}

	private void Awake()
	{
		// The handlers are kept in fields so that OnDestroy removes the same delegate instances
		// that Start added, because new lambdas would not unsubscribe.
		m_onHuntChanged = (CogHunt hunt, bool isActive) => UpdateMissionState(isActive, GlobalGameState.LastState.PlayerDrillshipLocation);
		m_onGameStateChanged = (in GlobalGameState state) => UpdateMissionState(CogHunt.IsActive, state.PlayerDrillshipLocation);
	}

	private void OnDestroy()
	{
		CogHunt.StateChanged -= m_onHuntChanged;
		GlobalGameState.StateChanged -= m_onGameStateChanged;
	}

	private void Start()
	{
		if (NetworkServer.active)
		{
			CogHunt.StateChanged += m_onHuntChanged;
			GlobalGameState.StateChanged += m_onGameStateChanged;
			UpdateMissionState(CogHunt.IsActive, GlobalGameState.LastState.PlayerDrillshipLocation);

			if (m_zone != null)
			{
				ScheduleZoneUpdate();
			}
		}
	}

	private void UpdateMissionState(bool huntActive, LandingSite playerLocation)
	{
		// When there is no drillship location, the default-area flag decides. For example, a
		// drillship on a site that is not listed here gives false, and the zone check below can
		// still turn that into true.
		m_isActive = playerLocation != null ? ArrayHelper.Contains(m_landingSites, playerLocation) : m_isDefaultArea;
		m_isActive = m_isActive || IsZoneActive();

		// A director that serves as both ignores the hunt and follows only the area.
		if (m_huntMissionDirector == m_workMissionDirector)
		{
			m_huntMissionDirector.SetActive(m_isActive);
		}
		else
		{
			if (m_huntMissionDirector != null)
			{
				// With separate directors, at most one is active: the hunt director while a hunt
				// runs, the work director otherwise, and neither when the area is inactive.
				m_huntMissionDirector.SetActive(m_isActive && huntActive);
			}

			if (m_workMissionDirector != null)
			{
				m_workMissionDirector.SetActive(m_isActive && !huntActive);
			}
		}
	}

	// Minimal update for mission bases. No need to run main update if it's elapsed seconds
	private void ScheduleZoneUpdate()
	{
		this.OnUpdate(5, s =>
		{
			s.UpdateMissionState(CogHunt.IsActive, GlobalGameState.LastState.PlayerDrillshipLocation);
			// Rescheduling from inside the callback makes the check repeat, so players entering or
			// leaving the zone are picked up without any event.
			s.ScheduleZoneUpdate();
		});
	}

	private bool IsZoneActive()
	{
		if (m_zone == null)
		{
			return false;
		}

		foreach (Player player in Player.Players)
		{
			if (m_zone.IsInsideBoundingVolume(player.transform.position))
			{
				return true;
			}
		}

		return false;
	}
}

/*
 * Publishes the local player's and drillship's status to SteelSeries GameSense as whole
 * percentages from 0 to 100. Player components are cached once in Awake, and drillship components
 * are fetched again each time the player's primary drillship changes. Every frame the handler
 * records where the drillship last stopped. About m_maxRate times a second it refreshes the
 * drillship cache, then converts each reading to a percentage and sends it only if that event's
 * value has changed.
 */
using System.Collections.Generic;
using Rock.Actions;
using SteelSeries.GameSense;
using UnityEngine;

public class GameSenseHandler : MonoBehaviour
{
	public const string Health = "HEALTH";
	public const string Eruption = "ERUPTION";
	public const string Ammo = "AMMO";
	public const string Items = "ITEMS";
	public const string Cargo = "CARGO";
	public const string Energy = "ENERGY";
	public const string Hull = "HULL";
	public const string CoreSlots = "CORE_SLOTS";
	public const string Travel = "TRAVEL";
	public const string Coal = "COAL";
	public const string Stamina = "STAMINA";
	
	[SerializeField, NotNull]
	private GameObject m_player;

	[SerializeField, NotNull] 
	private ItemDefinition m_coal;
	
	[SerializeField, Tooltip("How many times per second send events")]
	private int m_maxRate = 6;

	private TimeOffset m_lastReport;

	private Health m_health;
	private Stamina m_stamina;
	private ToolUser m_toolUser;
	private Inventory m_inventory;
	private TrainCrewMember m_crewMember;
	
	private TrainCrew m_crew;
	private Cargo m_cargo;
	private TrainRuntime m_runtime;
	private TrainCore m_core;
	private Train m_train;
	
	private bool m_lastStoppedOnSurface;
	private LandingSite m_lastStoppedLandingSite;

	private Dictionary<string, int> m_lastValue = new Dictionary<string, int>(16);

	private void Awake()
	{
		m_health = m_player.TryGetComponentSafe<Health>();
		m_stamina = m_player.TryGetComponentSafe<Stamina>();
		m_toolUser = m_player.TryGetComponentSafe<ToolUser>();
		m_inventory = m_player.TryGetComponentSafe<Inventory>();
		m_crewMember = m_player.TryGetComponentSafe<TrainCrewMember>();
	}

	private void Update()
	{
		if (Player.Local == m_player)
		{
			if (m_train != null)
			{
				// The stop point is refreshed only when the train has finished or none is stored,
				// so it holds the departure point during travel for the Travel progress
				// calculation.
				if (m_train.HasFinished || m_lastStoppedLandingSite == null)
				{
					m_lastStoppedOnSurface = m_train.IsOnSurface;
					m_lastStoppedLandingSite = m_train.Location;
				}
			}
			else
			{
				m_lastStoppedLandingSite = null;
				m_lastStoppedOnSurface = false;
			}
			float period = 1f / m_maxRate;
			if (m_lastReport.Elapsed.SecondsF > period)
			{
				// This must run before UpdateEvents, which reads the cargo, runtime, core and
				// train fields it sets.
				UpdateDrillship();
				UpdateEvents();
				m_lastReport = TimeOffset.Now;
			}
		}
	}

	private void UpdateDrillship()
	{
		// Components are fetched again only when the drillship changes, not on every report.
		if (m_crewMember.PrimaryDrillship != m_crew)
		{
			m_crew = m_crewMember.PrimaryDrillship;
			m_cargo = m_crew.TryGetComponentSafe<Cargo>();
			m_runtime = m_crew.TryGetComponentSafe<TrainRuntime>();
			m_core = m_crew.TryGetComponentSafe<TrainCore>();
			m_train = m_crew.TryGetComponentSafe<Train>();
		}
	}

	private void UpdateEvents()
	{
		float eruption;

		// The eruption scale reads 1 during the eruption, 0.33 to 1 across the pre-eruption stage,
		// and 0 to 0.33 over the rest of the cycle.
		if (Island.CurrentState == Island.Current.EruptionState)
		{
			eruption = 1f;
		}
		else if (Island.CurrentState == Island.Current.BeforeEruptionState)
		{
			eruption = Mathf.Lerp(0.33f, 1f, Island.CurrentNormalizedTime);
		}
		else
		{
			// For example, with a 100 s cycle, a 10 s pre-eruption stage and a 20 s eruption,
			// remaining is 70. If TimeToEruption is 45, timeToEruption is 35 and the lerp factor
			// is 0.5, which gives 0.165.
			float timeToEruption = Island.Current.TimeToEruption - Island.Current.BeforeEruptionState.LengthSeconds;
			float remaining = Island.Current.CycleLength - Island.Current.BeforeEruptionState.LengthSeconds - Island.Current.EruptionState.LengthSeconds;
			eruption = Mathf.Lerp(0f, 0.33f, remaining > 0f ? 1f - timeToEruption / remaining : 0f);
		}

		ReportEventNorm(Eruption, eruption);
		ReportEventNorm(Health, m_health.Level);
		ReportEventNorm(Stamina, m_stamina.Level);
		ReportEventNorm(Items, m_inventory.SlotUsage);
		
		float ammo = 0;
		if (m_toolUser.ActiveTool.TryGetComponentSafe<WeaponReloader>() is WeaponReloader reloader)
		{
			// Magazines of 20 or fewer rounds are divided by 9 rather than by capacity, so 6
			// loaded rounds read 66 and more than 9 clamp to 100.
			if (reloader.AmmoCapacity > 20)
			{
				ammo = (float) reloader.LoadedAmmoAmount / reloader.AmmoCapacity;
			}
			else
			{
				ammo = (float) reloader.LoadedAmmoAmount / 9;
			}
		}
		ReportEventNorm(Ammo, ammo);
		
		ReportEventNorm(Cargo, m_cargo != null ? CalculateUsageLevel(m_cargo) : 0f);
		ReportEventNorm(Energy, m_runtime?.EnergyLevel ?? 0f);
		ReportEventNorm(Hull, m_runtime?.HealthLevel ?? 0f);
		ReportEventNorm(CoreSlots,  m_core?.SlotUsage ?? 0f);
		ReportEventNorm(Travel,  (object)m_train != null ? TrainProgressHelper.CalculateProgress(m_train, m_lastStoppedLandingSite, m_lastStoppedOnSurface) : 0f);
		// Coal is divided by 20, so amounts of 20 or more report as full.
		ReportEventNorm(Coal,  (m_cargo?.GetAmount(m_coal, 20) ?? 0) / 20f);
	}

	private float CalculateUsageLevel(Cargo cargo)
	{
		int maxCapacity = 0;
		int usedCapacity = 0;
		
		foreach (var inventoryBase in cargo.Inventories)
		{
			// Only entries that cast to Inventory add to the totals.
			if (inventoryBase.TryCast(out Inventory inventory))
			{
				maxCapacity += inventory.Capacity;
				usedCapacity += inventory.UsedSlotCount;
			}
		}

		// If there is no usable capacity, the method returns 0 and skips the division.
		if (maxCapacity <= 0)
		{
			return 0f;
		}
		
		return (float) usedCapacity / maxCapacity;
	}
	
	private void ReportEventNorm(string name, float normalizedValue)
	{
		// For example, 0.537 becomes 53, and values outside 0 to 1 are clamped first.
		ReportEvent(name, Mathf.FloorToInt(Mathf.Clamp01(normalizedValue) * 100f));
	}

	private void ReportEvent(string name, int value)
	{
		// The first report of each name is always sent, and later reports are sent only when the
		// value differs from the last one sent.
		if (!m_lastValue.TryGetValue(name, out int lastValue) || lastValue != value)
		{
			m_lastValue[name] = value;
			GameSense.SendEvent(name, value);
		}
	}
}

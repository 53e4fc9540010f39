/*
 * Runs a timed work mission that picks a random mission location and, from its configured pools,
 * spawns a drillship at a free landing site, places a structure, picks a patrol path and enables
 * standalone crew. StartMission builds these pieces and claims the location. Update counts the
 * timer down while the island is not erupting, then sends the drillship away or ends the mission.
 * Pause and Resume pack or hide the pieces and then bring them back, while EndMission and
 * ShutdownMission tear them down. Saving stores references and last-picked indices; LateLoad
 * restores them and relinks mission references, and PostLoad re-claims the location or ends a
 * mission whose pieces are gone.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class CogWorkMission : CogMission, IPersistentBehaviourLateLoad<CogWorkMission.DataWorkMission>, IPersistentBehaviourPostLoad, IDataProvider<CogMissionData>
{
	[NotNull, SerializeField, Tooltip("Mission locations to choose from")]
	private CogMissionLocation[] m_missionLocations = EmptyArray<CogMissionLocation>.Value;
	[NotNull, SerializeField, Tooltip("Drillship prefabs")]
	private CogDrillshipBrain[] m_drillships = EmptyArray<CogDrillshipBrain>.Value;
	[NotNull, SerializeField, Tooltip("Structure prefabs")]
	private Structure[] m_structures = EmptyArray<Structure>.Value;
	[NotNull, SerializeField, Tooltip("PatrolPaths, used for work pathing when structure is not assigned")]
	private PatrolPath[] m_patrolPaths = EmptyArray<PatrolPath>.Value;
	[NotNull, SerializeField, Tooltip("Spawn locations for standalone crew")]
	private AgentSpawnLocations[] m_standaloneCrewLocations = EmptyArray<AgentSpawnLocations>.Value;

	[SerializeField, Tooltip("Self-spawning unit groups")]
	private StandaloneCrewBrain m_standaloneCrewBrain;

	[SerializeField, Tooltip("Work mission duration in seconds.")]
	private float m_duration = 120;

	[SerializeField, Tooltip("Temporary tag to set mission type, should match with unit types and drillship type.")]
	private TargetTags m_tags;

	/// <summary>
	/// Passed to TryFindRandomUnoccupiedLandingSite both when starting and when resuming, so it
	/// decides which landing sites count as free.
	/// </summary>
	[SerializeField, Tooltip("The amount of seconds that is used for the check if a landing site is occupied.")]
	private float m_maxSiteOccupationTime;

	private CogMissionLocation m_location;
	private Structure m_structure;
	private PatrolPath m_patrolPath;
	private CogDrillshipBrain m_drillship;

	/// <summary>
	/// Index of the previous pick, passed to RandomItemExcept on the next start and kept in saves;
	/// -1 means nothing has been picked yet.
	/// </summary>
	private int m_lastDrillshipIndex = -1;
	private int m_lastStructureIndex = -1;

	[Display]
	public CogDrillshipBrain Drillship => m_drillship;
	[Display]
	public Structure Structure => m_structure;
	[Display]
	public PatrolPath PatrolPath => m_patrolPath;

	/// <summary>
	/// Fires OnStructureDeath when the spawned structure dies, which clears m_structure so Update
	/// can end the mission.
	/// </summary>
	private EventCachedSubscriber<DeathEvent> m_structureDeath;
	private float m_remainingTime;

	public float RemainingTime => m_remainingTime;

	public ReadOnlySpan<CogMissionLocation> MissionLocations => m_missionLocations;

	public ReadOnlySpan<Structure> Structures => m_structures;

	[Validate("Standalone crew has no spawn locations assigned")]
	protected bool ValidateStandaloneLocations => m_standaloneCrewBrain == null || m_standaloneCrewLocations.Length > 0;

	/// <summary>
	/// Builds a new snapshot on every read, so later changes to the mission are not reflected in an
	/// older value.
	/// </summary>
	CogMissionData IDataProvider<CogMissionData>.Data => new CogMissionData(m_drillship, m_structure, m_patrolPath);

	private void Update()
	{
		// The timer is frozen while the island is in its eruption state.
		if (IsRunning && Island.CurrentState != Island.Current.EruptionState)
		{
			m_remainingTime -= Time.deltaTime;

			// && binds tighter than ||, so this reads "time is up, or a structure pool exists and
			// its structure is gone". Example: with 50 s left and the structure destroyed, the
			// mission still ends.
			if (m_remainingTime <= 0 || m_structures.Length > 0 && m_structure == null)
			{
				// With a drillship present, the drillship leaves instead of EndMission being
				// called directly.
				if (m_drillship != null)
				{
					m_drillship.LeaveAndDespawn();
				}
				else
				{
					EndMission();
				}
			}
		}
	}

	protected override bool StartMission()
	{
		// With nothing in any pool there is nothing to spawn, so the start fails.
		if (m_drillships.Length == 0 && m_structures.Length == 0 && m_standaloneCrewLocations.Length == 0)
		{
			return false;
		}

		LandingSite surfaceLocation = null;
		// Short-circuits, so a landing site is only searched once a location is found.
		// surfaceLocation can stay null, which skips the drillship but not the other pieces.
		bool locationFound = MissionLocations.TryFindRandomMissionLocation(this, m_drillships.Length > 0, m_structures.Length > 0, true, m_tags, out m_location)
			&& m_location.TryFindRandomUnoccupiedLandingSite(m_maxSiteOccupationTime, out surfaceLocation);
		if (locationFound)
		{
			if (surfaceLocation != null && m_drillships.Length > 0)
			{
				CogDrillshipBrain drillship = m_drillships.RandomItemExcept(m_lastDrillshipIndex);
				// Remembers which prefab was chosen so the next start can avoid repeating it.
				ArrayHelper.TryGetIndexOf(m_drillships, drillship, out m_lastDrillshipIndex);

				if (drillship != null)
				{
					m_drillship = UnityEngine.Object.Instantiate(drillship).GetComponent<CogDrillshipBrain>();
					m_drillship.MissionReference.Mission = this;
					// Don't spawn crew, because crew will be initialized from persistence later on
					m_drillship.Train.Wagons.Crew.ClaimByCogs();
					m_drillship.Train.Teleport(surfaceLocation, TrainState.Travel);
					m_drillship.Surface();
				}
			}

			if (m_structures.Length > 0)
			{
				Structure structure = m_structures.RandomItemExcept(m_lastStructureIndex);
				ArrayHelper.TryGetIndexOf(m_structures, structure, out m_lastStructureIndex);

				// The structure is spawned only if the location has a slot matching its tags;
				// otherwise m_structure stays null.
				if (m_location.TryFindRandomStructureLocation(structure.Tags, out var structureLocation))
				{
					m_structure = Instantiate(structure, structureLocation.transform.position, structureLocation.transform.rotation, structureLocation.transform);
					// Records the spawned structure on its slot.
					structureLocation.Structure = m_structure;
					m_structureDeath.Init(OnStructureDeath);
					m_structureDeath.Subscribe(m_structure.gameObject);

					if (m_structure.StandaloneCrewBrain != null)
					{
						m_structure.StandaloneCrewBrain.MissionReference.Mission = this;
					}
				}
			}

			// An existing path is kept. EndMission never clears it, so a path chosen once stays
			// for later runs.
			if (m_patrolPaths.Length > 0 && m_patrolPath == null)
			{
				m_patrolPath = m_patrolPaths[UnityEngine.Random.Range(0, m_patrolPaths.Length)];
			}

			if (m_standaloneCrewBrain != null)
			{
				foreach (StandaloneCrew crew in m_standaloneCrewBrain.StandaloneCrews)
				{
					// Each crew draws its own spawn locations independently, so several crews may
					// share one.
					crew.Locations = m_standaloneCrewLocations.RandomItem();
				}

				m_standaloneCrewBrain.MissionReference.Mission = this;
				m_standaloneCrewBrain.enabled = true;
			}
		}

		// Success needs a location plus at least one spawned or enabled piece. A failed start
		// leaves the timer and the location untouched.
		bool hasWork = locationFound && (m_drillship != null || m_structure != null || m_standaloneCrewBrain != null);

		if (hasWork)
		{
			// Claims the location, which ResumeMission and PostLoad later check, and resets the
			// timer to the full duration.
			m_location.ActiveMission = this;
			m_remainingTime = m_duration;
		}

		return hasWork;
	}

	protected override bool ResumeMission()
	{
		// Resumes only if this mission still owns its location.
		if (m_location != null && m_location.ActiveMission == this)
		{
			if (m_drillship != null && m_drillship.IsAiOwned) // if it's using player resources, then mission is paused when player exit the area
			{
				if (m_drillship.Train.Location != null) // Human player is outside of play zone and drillship is still there
				{
					m_drillship.Surface();
				}
				else if (m_location.TryFindRandomUnoccupiedLandingSite(m_maxSiteOccupationTime, out LandingSite surfaceLocation))
				{
					// If no landing site is free, the drillship is left hidden.
					m_drillship.Train.Teleport(surfaceLocation, TrainState.Travel, true);
					m_drillship.Surface();
				}
			}

			if (m_structure != null)
			{
				m_structure.Deploy();
			}

			if (m_standaloneCrewBrain != null)
			{
				m_standaloneCrewBrain.SetNewState(StandaloneCrewBrain.State.Spawning);
				m_standaloneCrewBrain.enabled = true;
			}

			// Resume counts as successful if any piece exists.
			return m_drillship != null || m_structure != null || m_standaloneCrewBrain != null;
		}

		return false;
	}

	/// <summary>
	/// Mirrors ResumeMission: packs the structure, hides the drillship and despawns the standalone
	/// crew without destroying anything.
	/// </summary>
	protected override void PauseMission()
	{
		if (m_structure != null)
		{
			m_structure.Pack();
		}

		if (m_drillship != null)
		{
			m_drillship.Hide();
		}

		if (m_standaloneCrewBrain != null)
		{
			m_standaloneCrewBrain.SetNewState(StandaloneCrewBrain.State.Despawning);
			m_standaloneCrewBrain.enabled = false;
		}
	}

	/// <summary>
	/// Frees the location, destroys a structure whose main part is still alive, sends the drillship
	/// away and clears every piece except the patrol path before the base class ends the mission.
	/// </summary>
	public override void EndMission()
	{
		if (m_standaloneCrewBrain != null)
		{
			m_standaloneCrewBrain.SetNewState(StandaloneCrewBrain.State.Destroying);
			m_standaloneCrewBrain.enabled = false;
		}

		if (m_location != null)
		{
			m_location.ActiveMission = null;
		}

		m_location = null;

		if (m_structure != null)
		{
			if (m_structure.MainPartDead == false)
			{
				m_structure.PackAndDestroy();
			}

			m_structure = null;
		}

		// Always unsubscribes, even when the structure has already died and been cleared.
		m_structureDeath.Unsubscribe();

		if (m_drillship != null)
		{
			m_drillship.LeaveAndDespawn();
			m_drillship = null;
		}

		base.EndMission();
	}

	/// <summary>
	/// Does nothing unless the mission is running. Unlike EndMission, it does not clear the fields
	/// or free the location.
	/// </summary>
	public void ShutdownMission()
	{
		if (IsRunning == false)
		{
			return;
		}

		if (m_standaloneCrewBrain != null)
		{
			m_standaloneCrewBrain.Shutdown();
		}

		if (m_structure != null && m_structure.MainPartDead == false)
		{
			m_structure.ShutdownStructure();
		}

		if (m_drillship != null)
		{
			// Crew shutdown goes through the IslandCogShutdown tracker only when the drillship has
			// a TrainCrew component.
			if (m_drillship.TryGetComponent(out TrainCrew trainCrew))
			{
				TrackingBehaviour<IslandCogShutdown>.Instance.ShutdownTrainCrew(trainCrew);
			}

			m_drillship.LeaveAndDespawn();
		}
	}

	private void OnStructureDeath(DeathEvent eventArgs)
	{
		m_structure = null;
	}

	#region Persistence
	public class DataWorkMission : DataCogMission
	{
		public float RemainingTime;
		public ObjectReference PatrolPath;
	}

	void IPersistentBehaviourBase<DataWorkMission>.Save(DataWorkMission data)
	{
		data.RemainingTime = m_remainingTime;

		data.Location = m_location.SaveReference();
		data.Structure = m_structure.SaveReference();
		// Only an AI-owned drillship is saved; otherwise a default reference is stored.
		data.Drillship = (m_drillship != null && m_drillship.IsAiOwned) ? m_drillship.SaveReference() : default;
		data.LastStructure = m_lastStructureIndex;
		data.LastDrillship = m_lastDrillshipIndex;
		data.PatrolPath = m_patrolPath.SaveReference();

		((IPersistentBehaviourBase<CogMission.Data>)this).Save(data);
	}

	/// <summary>
	/// Restores the saved fields and points every drillship and crew brain back at this mission
	/// before the base data loads. The location claim and the structure death subscription are left
	/// to PostLoad.
	/// </summary>
	void IPersistentBehaviourLateLoad<DataWorkMission>.LateLoad(DataWorkMission data)
	{
		m_remainingTime = data.RemainingTime;

		m_location = data.Location.LoadReference<CogMissionLocation>();
		m_structure = data.Structure.LoadReference<Structure>();
		m_drillship = data.Drillship.LoadReference<CogDrillshipBrain>();
		m_patrolPath = data.PatrolPath.LoadReference<PatrolPath>();
		m_lastDrillshipIndex = data.LastDrillship;
		m_lastStructureIndex = data.LastStructure;

		if (m_drillship != null)
		{
			m_drillship.MissionReference.Mission = this;
		}

		if (m_structure != null)
		{
			if (m_structure.StandaloneCrewBrain != null)
			{
				m_structure.StandaloneCrewBrain.MissionReference.Mission = this;
			}
		}

		if (m_standaloneCrewBrain != null)
		{
			m_standaloneCrewBrain.MissionReference.Mission = this;
		}

		((IPersistentBehaviourLateLoad<CogMission.Data>)this).LateLoad(data);
	}

	void IPersistentBehaviourPostLoad.PostLoad()
	{
		if (IsRunning)
		{
			// A running mission with no pieces left after loading is ended at once.
			if (m_drillship == null && m_structure == null && m_standaloneCrewBrain == null)
			{
				EndMission();
			}
			else if (m_location == null) // If location or position is removed, then save will be corrupted, if position is missing, than we can't get locations
			{
				if (m_drillship != null)
				{
					m_drillship.LeaveAndDespawn();
				}
				else
				{
					EndMission();
				}
			}
			else
			{
				// For ai persistence, if drillship is alive, then crew and turrets should be there
				m_location.ActiveMission = this;

				// Subscribes again so that a structure destroyed after loading still clears
				// m_structure.
				if (m_structure != null)
				{
					m_structureDeath.Init(OnStructureDeath);
					m_structureDeath.Subscribe(m_structure.gameObject);
				}
				else if (m_standaloneCrewBrain != null)
				{
					// Reached only when there is no structure; each crew's spawn locations are
					// checked against the current pool.
					foreach (StandaloneCrew crew in m_standaloneCrewBrain.StandaloneCrews)
					{
						if (ArrayHelper.Contains(m_standaloneCrewLocations, crew.Locations) == false) // if spawn location was changed or deleted, then so removed from pool
						{
							crew.Locations = m_standaloneCrewLocations.RandomItem();
						}
					}
				}
			}
		}
	}
	#endregion
}

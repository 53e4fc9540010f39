/*
 * Runs on the server only, keeping a set of StandaloneCrew components spawning until the island's
 * time to eruption drops to a randomly chosen threshold, then switching them to despawning.
 * Enabling starts a coroutine that calls Tick at a steady interval, and Tick changes state through
 * SetNewState, which calls SetState only on an actual change. The current state is saved and
 * restored through Data, and Shutdown hands each crew to IslandCogShutdown before disabling the
 * brain.
 */
using System;
using System.Collections;
using Rock.Localization;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class StandaloneCrewBrain : MonoBehaviour, IPersistentBehaviourLateLoad<StandaloneCrewBrain.Data>
{
	public enum State
	{
		Spawning = 0,
		Despawning = 1,
		Destroying = 2
	}

	[SerializeField, NotNull] private MissionReference m_missionReference = default;
	[SerializeField, UnityEngine.Tooltip("Time for the standalone cogs to start returning before eruption")]
	private Vector2 m_returnTimeRange = new Vector2(80, 120);
	[SerializeField, ValidateComponents] private StandaloneCrew[] m_crew = EmptyArray<StandaloneCrew>.Value;

	private float m_returnTime;
	/// <summary>
	/// Spawning is 0, so a fresh brain starts in Spawning and the first Tick above the threshold
	/// only calls SpawnReinforcements, never Respawn.
	/// </summary>
	private State m_currentState;
	
	public MissionReference MissionReference => m_missionReference;
	public float CallCrewDuration => m_returnTime;
	public ReadOnlySpan<StandaloneCrew> StandaloneCrews => m_crew;

	[Validate("The brain should be disabled in the scene", Mode = ValidationInspectorMode.PlayMode)]
	protected bool ValidateIsDisabled => !enabled;
	
	#region Unity events
	
	private void OnEnable()
	{
		if (NetworkServer.active)
		{
			// Drawn once per enable; a range of (80, 120) might give 95, and crews then stay in
			// Spawning while TimeToEruption exceeds 95.
			m_returnTime = Random.Range(m_returnTimeRange.x, m_returnTimeRange.y);

			SetCrewEnabled(true);
			StartCoroutine(BrainUpdate());
		}
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		// Also runs on clients and after Shutdown sets enabled to false, so the crews are disabled
		// whenever the brain is.
		SetCrewEnabled(false);
	}
	
	#endregion

	#region Crew functions
	private void SetCrewEnabled(bool isEnabled)
	{
		foreach (var standaloneCrew in m_crew)
		{
			standaloneCrew.enabled = isEnabled;
		}
	}

	public void DespawnCurrentCrew()
	{
		foreach (var standaloneCrew in m_crew)
		{
			standaloneCrew.StopSpawning(AgentDespawn.Mode.Destroy);
		}
	}

	public void SetNewState(State state)
	{
		if (m_currentState != state)
		{
			SetState(state);
		}
	}

	private void SetState(State state)
	{
		foreach (var standaloneCrew in m_crew)
		{
			if (state == State.Spawning)
			{
				standaloneCrew.Respawn();
			}
			else if (m_currentState == State.Spawning)
			{
				standaloneCrew.StopSpawning(state == State.Despawning ? AgentDespawn.Mode.Destroy : AgentDespawn.Mode.Destroy);
			}
			else
			{
				standaloneCrew.ChangeDespawning(state == State.Despawning ? AgentDespawn.Mode.Destroy : AgentDespawn.Mode.Destroy);
			}
		}
		m_currentState = state;
	}
	#endregion
	
	private IEnumerator BrainUpdate()
	{
		// One interval is drawn per coroutine start and reused, so each brain ticks at a fixed
		// period between 1 and 1.2 seconds.
		var waitSecond = new WaitForSeconds(Random.Range(1f, 1.2f));
		while (true)
		{
			yield return waitSecond;
			Tick();
		}
	}

	private void Tick()
	{
		if (Island.Current.TimeToEruption > m_returnTime)
        {
	        if (m_currentState != State.Spawning)
	        {
		        SetNewState(State.Spawning);
	        }
	        SpawnReinforcements();
        }
        else if (m_currentState == State.Spawning)
        {
	        SetNewState(State.Despawning);
        }
	}

	private void SpawnReinforcements()
	{
		foreach (var standaloneCrew in m_crew)
		{
			standaloneCrew.SpawnReinforcements();
		}
	}

	#region Public functions
	public void Shutdown()
	{
		foreach (var crew in m_crew)
		{
			TrackingBehaviour<IslandCogShutdown>.Instance.ShutdownStandaloneCrew(crew);
		}
		enabled = false;
	}
	#endregion

	#region Interface implementations
	void IPersistentBehaviourBase<Data>.Save(Data data)
	{
		data.State = m_currentState;
	}

	void IPersistentBehaviourLateLoad<Data>.LateLoad(Data data)
	{
		m_currentState = data.State;
		// Only a non-spawning state is pushed to the crews; a restored Spawning state leaves them
		// as they are.
		if (m_currentState != State.Spawning)
		{
			SetState(m_currentState);
		}
	}
	#endregion
	
	#region Data classes

	public class Data : DataComponent
	{
		public State State;
	}
	#endregion
}

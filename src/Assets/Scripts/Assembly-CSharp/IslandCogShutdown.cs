/*
 * Queues cogs and AI drillships for a staged, server-driven shutdown when their crew or the
 * island's lava source stops. Cogs from a standalone crew, a drillship crew or the whole island
 * are stripped of their team, have their brain disabled, and go into a set that a routine drains a
 * few at a time every two seconds. Drillships go into a list that a second routine releases one by
 * one across a time window, which is cut short when the eruption is near. Both queues are saved
 * only while non-empty, rebuilt on late load, and their routines are started again in PostLoad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public partial class IslandCogShutdown : TrackingBehaviour<IslandCogShutdown>, IPersistentBehaviourLateLoad<DataIslandCogShutdown>, IPersistentBehaviourPostLoad, IPersistentSaveCondition
{
	/// <summary>
	/// Shared scratch list for ShutdownCrewlessCogs; it is cleared after each use so it never
	/// carries cogs into the next call.
	/// </summary>
	private static List<GameObject> m_tmpList = new List<GameObject>(128);

	[SerializeField]
	[Tooltip("How many cogs to shutdown each 2-second cycle")]
	private int m_shutdownCountPerCycle = 4;

	[SerializeField]
	[Tooltip("Distance in which cogs will shutdown instead of disapear around player")]
	private float m_shutdownDistance = 100f;

	[SerializeField]
	[Tooltip("Time when drillships start to leave and when they finish")]
	private Vector2 m_exitTimeRange = new Vector2(10f, 40f);

	private HashSet<GameObject> m_shutdownQueue = new HashSet<GameObject>();

	private List<CogDrillshipBrain> m_drillshipShutDownQueue = new List<CogDrillshipBrain>();

	private RoutineRun m_routine;

	private RoutineRun m_drillshipRoutine;

	private float m_drillshipRoutineStartTime;

	private float m_drillshipRoutineEndTime;

	/// <summary>
	/// Runs once when the game loads, so the static handler is subscribed regardless of whether any
	/// instance exists yet.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		LavaSource.Deactivated += OnLavaSourceDeactivated;
	}

	private void Awake()
	{
		m_routine = new RoutineRun(this, OnShutdownProgress);
		m_drillshipRoutine = new RoutineRun(this, OnDrillshipShutdownProgress);
	}

	private static void OnLavaSourceDeactivated(LavaSource lavaSource)
	{
		// Acts only on the server and only if an instance is tracked; otherwise the deactivation
		// is ignored.
		if (NetworkServer.active && TrackingBehaviour<IslandCogShutdown>.Instance != null)
		{
			TrackingBehaviour<IslandCogShutdown>.Instance.ShutdownCrewlessCogs();
		}
	}

	public void ShutdownStandaloneCrew(StandaloneCrew crew)
	{
		foreach (CrewGroup group in crew.Groups)
		{
			foreach (Agent agent in group.AgentList)
			{
				if (agent != null)
				{
					// The team is cleared before queueing, so the cog stops counting as hostile
					// while it waits for its turn in the routine.
					agent.Target.Team.SetTeam(TeamId.None, notifyChildHierarchy: false);
					PrepareShutdown(agent.gameObject);
				}
			}
		}
		StartShutdownRoutine();
	}

	/// <summary>Cogs of no drillship crew: those near a player shut down, the others disappear.</summary>
	public void ShutdownCrewlessCogs()
	{
		var players = new List<Vector3>(Player.Players.Count);
		foreach (Player player in Player.Players)
		{
			players.Add(player.transform.position);
		}
		foreach (Agent agent in Agent.Instances)
		{
			// Agents with a TrainCrewMember component are left out here.
			if (!agent.TryGetComponent<TrainCrewMember>(out _))
			{
				m_tmpList.Add(agent.gameObject);
			}
		}
		foreach (GameObject cog in m_tmpList)
		{
			// A player counts as nearby only when strictly closer than m_shutdownDistance, e.g.
			// 99.9 with the default 100.
			if (IsNearbyPlayer(players.ToArray(), cog.transform.position))
			{
				PrepareShutdown(cog);
			}
			else
			{
				UnityEngine.Object.Destroy(cog);
			}
		}
		m_tmpList.Clear();
		StartShutdownRoutine();
	}

	/// <summary>The cogs of a drillship crew shut down.</summary>
	public void ShutdownTrainCrew(TrainCrew crew)
	{
		foreach (var reference in crew.Crew)
		{
			TrainCrewMember member = reference.GetValueOrDefault();
			if (member != null)
			{
				member.Team.SetTeam(TeamId.None, false);
				PrepareShutdown(member.gameObject);
			}
		}
		StartShutdownRoutine();
	}

	private bool IsNearbyPlayer(ReadOnlySpan<Vector3> players, Vector3 cogPosition)
	{
		foreach (Vector3 player in players)
		{
			if (Vector3.Distance(cogPosition, player) < m_shutdownDistance)
			{
				return true;
			}
		}
		return false;
	}

	private void PrepareShutdown(GameObject agent)
	{
		// HashSet.Add returns false for a cog already queued, so its brain is disabled only the
		// first time.
		if (m_shutdownQueue.Add(agent) && agent.TryGetComponent<Brain>(out var brain))
		{
			brain.enabled = false;
		}
	}

	private void StartShutdownRoutine()
	{
		// Calling this with an empty queue or while the routine runs does nothing, so several
		// shutdown calls share one running routine.
		if (m_shutdownQueue.Count > 0 && !m_routine.IsRunning)
		{
			m_routine.Restart();
		}
	}

	private object OnShutdownProgress()
	{
		// When the routine reports it is not running, this step only waits the start of
		// m_exitTimeRange before draining.
		if (!m_routine.IsRunning)
		{
			return new WaitForSeconds(m_exitTimeRange.x);
		}
		// Cogs destroyed while waiting are removed first, so the count and the Shutdown calls only
		// see live objects.
		m_shutdownQueue.RemoveWhere((GameObject s) => s == null);
		// With the default of 4 and 10 queued cogs, the ticks remove 4, 4, then 2, and the routine
		// ends.
		int count = Math.Min(m_shutdownCountPerCycle, m_shutdownQueue.Count);
		for (int i = 0; i < count; i++)
		{
			Shutdown(m_shutdownQueue.RemoveFirst());
		}
		if (m_shutdownQueue.Count > 0)
		{
			return Yield.WaitForTwoSeconds;
		}
		return RoutineRun.YieldBreak;
	}

	private void Shutdown(GameObject agent)
	{
		// Active cogs get a death event with this object as source and the Shutdown damage type;
		// inactive ones cannot play it and are destroyed at once.
		if (agent.activeInHierarchy)
		{
			agent.Raise(new DeathEvent(base.gameObject, DamageType.Shutdown));
		}
		else
		{
			UnityEngine.Object.Destroy(agent);
		}
	}

	public void ShutdownDrillship(TrainWagons drillship)
	{
		// Only AI-owned drillships that have a CogDrillshipBrain are handled; any other drillship
		// is left as it is.
		if (drillship.Crew.IsAiOwned && drillship.TryGetComponent<CogDrillshipBrain>(out var brain))
		{
			ShutdownTrainCrew(drillship.Crew);
			m_drillshipShutDownQueue.Add(brain);
			drillship.Crew.SetTeam(TeamId.None);
			StartDrillshipShutDownRoutine();
		}
	}

	private void StartDrillshipShutDownRoutine()
	{
		if (m_drillshipShutDownQueue.Count > 0 && !m_drillshipRoutine.IsRunning)
		{
			m_drillshipRoutineStartTime = Time.time;
			// The window normally lasts x + y of m_exitTimeRange, but it must end before the
			// eruption, leaving the first ship its own exit time. With x=10, y=40 and an exit time
			// of 30: at 100 s to eruption the window ends 50 s from now; at 60 s it ends 60 − 30 =
			// 30 s from now.
			if (Island.Current.TimeToEruption - m_exitTimeRange.x - m_exitTimeRange.y > m_drillshipShutDownQueue[0].ExitTimeRange.y)
			{
				m_drillshipRoutineEndTime = Time.time + m_exitTimeRange.x + m_exitTimeRange.y;
			}
			else
			{
				m_drillshipRoutineEndTime = Time.time + Island.Current.TimeToEruption - m_drillshipShutDownQueue[0].ExitTimeRange.y;
			}
			m_drillshipRoutine.Restart();
		}
	}

	private object OnDrillshipShutdownProgress()
	{
		if (!m_drillshipRoutine.IsRunning && Island.Current.TimeToEruption - m_exitTimeRange.x > m_drillshipShutDownQueue[0].ExitTimeRange.y)
		{
			return new WaitForSeconds(m_exitTimeRange.x);
		}
		// Ships are spread evenly over the window: 5 ships over 50 s gives an interval of 10 s,
		// and at 23 s elapsed CeilToInt(2.3) = 3 ships are due.
		float interval = (m_drillshipRoutineEndTime - m_drillshipRoutineStartTime) / m_drillshipShutDownQueue.Count;
		int dueCount = Mathf.CeilToInt((Time.time - m_drillshipRoutineStartTime) / interval);
		bool noneLeaving = true;
		int shutdownCount = Mathf.Min(dueCount, m_drillshipShutDownQueue.Count);
		for (int i = 0; i < shutdownCount; i++)
		{
			if (!(m_drillshipShutDownQueue[i] != null))
			{
				continue;
			}
			// A drillship that players have taken over is dropped from the list by nulling its
			// slot, not told to leave.
			if (m_drillshipShutDownQueue[i].TryGetComponent<TrainCrew>(out var crew) && crew.IsPlayerOwned)
			{
				m_drillshipShutDownQueue[i] = null;
				continue;
			}
			noneLeaving = false;
			m_drillshipShutDownQueue[i].LeaveAndDespawn();
		}
		// The routine ends only once every slot has been reached and each one is null or was
		// nulled as player-owned.
		if (noneLeaving && shutdownCount == m_drillshipShutDownQueue.Count)
		{
			m_drillshipShutDownQueue.Clear();
			return RoutineRun.YieldBreak;
		}
		return Yield.WaitForSecond;
	}

	private void PrepareDrillshipShutdown(GameObject drillship)
	{
		// Both the brain and the wagons are needed; a loaded reference that lacks either is
		// dropped.
		if (drillship.TryGetComponent<CogDrillshipBrain>(out var brain) && drillship.TryGetComponent<TrainWagons>(out var wagons))
		{
			m_drillshipShutDownQueue.Add(brain);
			wagons.Crew.SetTeam(TeamId.None);
		}
	}

	bool IPersistentSaveCondition.ShouldSave()
	{
		// Nothing is written when both queues are empty.
		if (m_shutdownQueue.Count <= 0)
		{
			return m_drillshipShutDownQueue.Count > 0;
		}
		return true;
	}

	void IPersistentBehaviourBase<DataIslandCogShutdown>.Save(DataIslandCogShutdown data)
	{
		data.ShutdownQueue.Clear();
		foreach (GameObject item in m_shutdownQueue)
		{
			data.ShutdownQueue.Add(item.SaveReference());
		}
		data.DrillShipQueue.Clear();
		foreach (CogDrillshipBrain drillShip in m_drillshipShutDownQueue)
		{
			data.DrillShipQueue.Add(drillShip.SaveReference());
		}
	}

	void IPersistentBehaviourLateLoad<DataIslandCogShutdown>.LateLoad(DataIslandCogShutdown data)
	{
		// Refilling through PrepareShutdown disables the restored cogs' brains again; starting the
		// routines is left to PostLoad.
		m_shutdownQueue.Clear();
		foreach (ObjectReference shutdown in data.ShutdownQueue)
		{
			if (shutdown.TryLoadReference(out GameObject target))
			{
				PrepareShutdown(target);
			}
		}
		m_drillshipShutDownQueue.Clear();
		foreach (ObjectReference drillShip in data.DrillShipQueue)
		{
			if (drillShip.TryLoadReference(out GameObject drillshipObject))
			{
				PrepareDrillshipShutdown(drillshipObject);
			}
		}
	}

	void IPersistentBehaviourPostLoad.PostLoad()
	{
		if (m_shutdownQueue.Count > 0)
		{
			StartShutdownRoutine();
		}
		if (m_drillshipShutDownQueue.Count > 0)
		{
			StartDrillshipShutDownRoutine();
		}
	}
}

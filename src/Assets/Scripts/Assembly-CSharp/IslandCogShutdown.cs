using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public partial class IslandCogShutdown : TrackingBehaviour<IslandCogShutdown>, IPersistentBehaviourLateLoad<DataIslandCogShutdown>, IPersistentBehaviourPostLoad, IPersistentSaveCondition
{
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

	private static void OnLavaSourceDeactivated(LavaSource obj)
	{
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
					agent.Target.Team.SetTeam(TeamId.None, notifyChildHierarchy: false);
					PrepareShutdown(agent.gameObject);
				}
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
		if (m_shutdownQueue.Add(agent) && agent.TryGetComponent<Brain>(out var component))
		{
			component.enabled = false;
		}
	}

	private void StartShutdownRoutine()
	{
		if (m_shutdownQueue.Count > 0 && !m_routine.IsRunning)
		{
			m_routine.Restart();
		}
	}

	private object OnShutdownProgress()
	{
		if (!m_routine.IsRunning)
		{
			return new WaitForSeconds(m_exitTimeRange.x);
		}
		m_shutdownQueue.RemoveWhere((GameObject s) => s == null);
		int num = Math.Min(m_shutdownCountPerCycle, m_shutdownQueue.Count);
		for (int i = 0; i < num; i++)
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
		if (drillship.Crew.IsAiOwned && drillship.TryGetComponent<CogDrillshipBrain>(out var component))
		{
			ShutdownTrainCrew(drillship.Crew);
			m_drillshipShutDownQueue.Add(component);
			drillship.Crew.SetTeam(TeamId.None);
			StartDrillshipShutDownRoutine();
		}
	}

	private void StartDrillshipShutDownRoutine()
	{
		if (m_drillshipShutDownQueue.Count > 0 && !m_drillshipRoutine.IsRunning)
		{
			m_drillshipRoutineStartTime = Time.time;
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
		float num = (m_drillshipRoutineEndTime - m_drillshipRoutineStartTime) / (float)m_drillshipShutDownQueue.Count;
		int num2 = Mathf.CeilToInt((Time.time - m_drillshipRoutineStartTime) / num);
		bool flag = true;
		int num3 = Mathf.Min(num2, m_drillshipShutDownQueue.Count);
		for (int i = 0; i < num3; i++)
		{
			if (!(m_drillshipShutDownQueue[i] != null))
			{
				continue;
			}
			if (m_drillshipShutDownQueue[i].TryGetComponent<TrainCrew>(out var component) && component.IsPlayerOwned)
			{
				m_drillshipShutDownQueue[i] = null;
				continue;
			}
			flag = false;
			m_drillshipShutDownQueue[i].LeaveAndDespawn();
		}
		if (flag && num3 == m_drillshipShutDownQueue.Count)
		{
			m_drillshipShutDownQueue.Clear();
			return RoutineRun.YieldBreak;
		}
		return Yield.WaitForSecond;
	}

	private void PrepareDrillshipShutdown(GameObject drillship)
	{
		if (drillship.TryGetComponent<CogDrillshipBrain>(out var component) && drillship.TryGetComponent<TrainWagons>(out var component2))
		{
			m_drillshipShutDownQueue.Add(component);
			component2.Crew.SetTeam(TeamId.None);
		}
	}

	bool IPersistentSaveCondition.ShouldSave()
	{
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
			if (drillShip.TryLoadReference(out GameObject target2))
			{
				PrepareDrillshipShutdown(target2);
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

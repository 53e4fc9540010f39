/*
 * Keeps a crew's agent groups topped up from a spawn location whose SpawnType matches the crew
 * definition, and can send its live agents off to despawn or call that off. One timer per group,
 * sized in Awake from Groups.Count, tracks the respawn cooldown: positive infinity means no
 * cooldown is running yet. SpawnAgents starts that cooldown when a group first needs reinforcement
 * and spawns once it has passed. Save stores a reference to the spawn locations, and LateLoad
 * resolves it again before handing off to the base crew loading.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class StandaloneCrew : CrewBase, IPersistentBehaviourLateLoad<DataStandaloneCrew>, IPersistentSaveCondition
{
	[SerializeField] private UnitSpawner m_spawner = default;
	[SerializeField, UnityEngine.Tooltip("Groups get reinforced when their size get under this threshold")]
	private float m_reinforcementThreshold = 0.35f;
	[SerializeField, UnityEngine.Tooltip("Distance from the spawn point at which the cogs get despawned. When a the value is < 0 use the defualt spawner value")]
	private float m_despawnDistance = -1;
	[SerializeField, UnityEngine.Tooltip("Time from killing the first unit before the whole group is able to respawn")]
	private float m_respawnCooldownTime = 20;

	private AgentSpawnLocations m_locations;
	private float[] m_timers;
	public AgentSpawnLocations Locations { get { return m_locations; } set { m_locations = value; } }

	#region Unity functions
	
	private void Awake()
	{
		m_timers = new float[Groups.Count];
	}

	private void OnEnable()
	{
		for (var i = 0; i < Groups.Count; i++)
		{
			var group = Groups[i];
			group.AgentList.RemoveDead();

			// Groups that still have agents wait for a first loss to start the cooldown; empty
			// groups get 0 so the next SpawnAgents call can refill them at once.
			m_timers[i] = group.Agents.Length > 0
				? float.PositiveInfinity
				: 0f;
			
			group.Definition.GroupType.InitializeAgents(group.Agents, Context);
		}
	}
	
	#endregion

	public void Respawn()
	{
		for (var i = 0; i < m_groups.Length; i++)
		{
			var agents = m_groups[i];
			agents.RemoveDead();
			for (int t = 0; t < agents.Count; t++)
			{
				// Turning despawn off on every live agent cancels a despawn started by
				// StopSpawning or ChangeDespawning.
				agents[t].Despawn.enabled = false;
			}
		}
	}
	
	public void StopSpawning(AgentDespawn.Mode mode)
	{
		if (m_locations == null) return; // We need to check it here, because standalone crews can spawn their cogs but not have any locations
		if (!m_locations.Locations.TryGetRandomItem(this, (comp, elem) => elem.SpawnType == comp.m_definition.SpawnType, out var location) || location.Points.Length == 0)
		{
			Debug.LogError($"A location for {m_definition.SpawnType} was not found at {m_locations.gameObject.name} gameobject");
			return;
		}

		for (var i = 0; i < m_groups.Length; i++)
		{
			ref var agents = ref m_groups[i];
			agents.RemoveDead();
			for (int t = 0; t < agents.Count; t++)
			{
				// With the default m_despawnDistance of -1, agents use the location's Radius as
				// their despawn distance.
				agents[t].Despawn.SetTarget(location.CenterPoint.position, m_despawnDistance >= 0 ? m_despawnDistance : location.Radius);
				agents[t].Despawn.Initialize(mode, m_spawner);
				agents[t].Despawn.enabled = true;
			}
		}
	}
 
	public void ChangeDespawning(AgentDespawn.Mode mode)
	{
		for (var i = 0; i < m_groups.Length; i++)
		{
			var agents = m_groups[i];
			agents.RemoveDead();
			for (int t = 0; t < agents.Count; t++)
			{
				agents[t].Despawn.Initialize(mode, m_spawner);
				agents[t].Despawn.enabled = true;
			}
		}
	}

	#region Base functions overrides

	// A group below the reinforcement threshold respawns at a spawn location of the crew's type, once the cooldown that
	// started with its first loss has passed; an empty group at enable (timer 0) respawns at once.
	protected override void SpawnAgents(Span<GroupInfo> reinforcements, int maxAgentCount)
	{
		if (m_locations == null || !m_locations.Locations.TryGetRandomItem(this, (comp, elem) => elem.SpawnType == comp.m_definition.SpawnType, out var location) || location.Points.Length == 0)
			return;

		for (var i = 0; i < reinforcements.Length && maxAgentCount > 0; i++)
		{
			var info = reinforcements[i];
			if (info.Reinforcement <= 0)
				continue;
			// Example with the default 20 s cooldown: a first need seen at Time.time 100 sets the
			// timer to 120. After that, a group of 10 refills only once it is down to 3 or fewer
			// agents, since 3 < 10 * 0.35 = 3.5.
			if (float.IsPositiveInfinity(m_timers[i]))
				m_timers[i] = Time.time + m_respawnCooldownTime;
			if (Time.time < m_timers[i] || info.AgentCount >= info.GroupSize * m_reinforcementThreshold)
				continue;

			// The count is capped by the reinforcement, the remaining budget and the location's
			// points; for example 5, 3 and 4 give 3. Each point is an offset from the center point
			// and uses the center's rotation.
			Span<QTransform> points = stackalloc QTransform[Mathf.Min(info.Reinforcement, maxAgentCount, location.Points.Length)];
			for (var p = 0; p < points.Length; p++)
				points[p] = new QTransform(location.CenterPoint.position + location.Points[p], location.CenterPoint.rotation);
			var agents = Groups[i].SpawnAgents(m_spawner, points, Context);
			OnAgentsSpawn(agents);
			maxAgentCount -= agents.Length;
			// Resetting to infinity makes the next loss start a fresh cooldown.
			m_timers[i] = float.PositiveInfinity;
		}
	}

	protected override void OnAgentsSpawn(ReadOnlySpan<Agent> agents)
	{
		base.OnAgentsSpawn(agents);

		foreach (var agent in agents)
		{
			agent.Despawn.Initialize(AgentDespawn.Mode.Destroy, m_spawner);
		}
	}

	#endregion

	#region Interface implementations

	/// <summary>
	/// Save dereferences m_locations, so a crew without locations is not saved.
	/// </summary>
	public bool ShouldSave() => m_locations != null;
	
	void IPersistentBehaviourBase<DataStandaloneCrew>.Save(DataStandaloneCrew data)
	{
		data.Locations = m_locations.SaveReference();
		((IPersistentBehaviourBase<DataCrew>)this).Save(data);
	}

	void IPersistentBehaviourLateLoad<DataStandaloneCrew>.LateLoad(DataStandaloneCrew data)
	{
		m_locations = data.Locations.LoadReference<AgentSpawnLocations>();
		// If the saved locations no longer resolve, every agent is destroyed and the groups are
		// cleared before the base crew data is loaded.
		if (m_locations == null)
		{
			foreach (var agentgroup in m_groups)
			{
				foreach (var agent in agentgroup)
				{
					Destroy(agent.gameObject);
				}
				agentgroup.Clear();
			}
		}
		((IPersistentBehaviourLateLoad<DataCrew>)this).LateLoad(data);
	}

	#endregion
}

/*
 * Runs, on the server, the agents that belong to a drillship train. Start registers
 * SpawnReinforcements through OnUpdate with a 0.5 argument. SpawnAgents places the first batch on
 * shuffled wagon spawn points and every later batch through the spawner system. LoadCrew gives
 * each live agent a despawn target at a wagon spawn point and reports whether all active agents
 * are inside the wagons. Groups are reinitialized when the train enters Deploy, and the spawn
 * count and definition are saved and loaded ahead of the base crew data.
 */
using System;
using UnityEngine.Networking;
using Shared;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

public class DrillshipCrew : CrewBase, IDataProvider<CrewLocationData>, IPersistentBehaviourLateLoad<DataDrillshipCrew>
{
    /// <summary>
    /// While positive, the next SpawnAgents call uses wagon spawn points instead of the spawner; it
    /// is then set to zero, and the value survives save and load.
    /// </summary>
    [SerializeField]
    [Tooltip("How many agents get spawned immediatelly when drillship surfaces")]
    [FormerlySerializedAs("m_maxSpawnPerWave")]
    private int m_initialSpawnCount = 5;

    [SerializeField]
    [Tooltip("Add spawned agents into TrainCrew, should be disabled for ClaimDrillships")] 
    private bool m_addAgentsIntoCrew = true;

    [NotNull]
    [SerializeField]
    private Train m_train;
        
    [NotNull]
    [SerializeField]
    private TrainWagons m_wagons;        

    [NotNull]
    [SerializeField]
    private TrainCrew m_crew;
    
    [NotNull]
    [SerializeField]
    private AgentSpawnerSystem m_spawner;

    public TrainCrew Crew => m_crew;

    /// <summary>
    /// Built anew on every access from the train's current object and location.
    /// </summary>
    CrewLocationData IDataProvider<CrewLocationData>.Data => new CrewLocationData(m_train.gameObject, m_train.Location);

    private void Awake()
    {
        // Only the server subscribes; the unconditional removal in OnDestroy is a no-op for a
        // handler that was never added.
        if (NetworkServer.active)
        {
            m_train.TrainStateChanged += OnStateChanged;
        }
    }

    private void OnDestroy()
    {
        m_train.TrainStateChanged -= OnStateChanged;
    }

    private void Start() 
    {
        if (NetworkServer.active) this.OnUpdate(0.5f,s => s.SpawnReinforcements()); 
    }

    protected override void SpawnAgents(Span<GroupInfo> reinforcements, int maxAgentCount)
    {
        if (m_initialSpawnCount > 0)
        {
            // Requests above 128 points go on the heap to bound stack use; smaller ones use
            // stackalloc.
            Span<QTransform> positions = maxAgentCount > 128 ? new QTransform[maxAgentCount]: stackalloc QTransform[maxAgentCount];
            // From here maxAgentCount is the number of points actually found, which the buffer
            // size caps.
            maxAgentCount = LoadSpawnPoints(positions);
            positions = positions.Slice(0, maxAgentCount); // shrink to actual size

            // Each group takes a prefix of the remaining points. With 10 points and reinforcements
            // of 4 and 8, the first group gets 4 and the second gets the other 6. The loop stops
            // once no points remain.
            for (int i = 0; i < reinforcements.Length && positions.Length > 0; i++)
            {
                int spawnCount = Mathf.Min(positions.Length, reinforcements[i].Reinforcement);
                var agents = Groups[i].SpawnAgents(null, positions.Slice(0, spawnCount), Context);
                OnAgentsSpawn(agents);
                // The slice advances by the number actually spawned, so points a group left unused
                // pass to the next group.
                positions = positions.Slice(agents.Length);
            }

            m_initialSpawnCount = 0;
        }
        else
        {
            for (int i = 0; i < m_groups.Length; i++)
            {
                // Each group is capped by the budget left after earlier groups. Reinforcements are
                // indexed by group position.
                var agents = Groups[i].SpawnAgents(m_spawner, m_definition.SpawnType, Context, Mathf.Min(maxAgentCount, reinforcements[i].Reinforcement));
                OnAgentsSpawn(agents);
                maxAgentCount -= agents.Length; // if actual spawn is smaller than desired, lower the counter
            }
        }
    }

    /// <summary>
    /// Fills results from each wagon's spawn points in wagon order until the buffer is full. It
    /// then shuffles only the filled part and returns its length.
    /// </summary>
    private int LoadSpawnPoints(Span<QTransform> results)
    {
        int length = 0;
        foreach (var wagon in m_wagons.Wagons)
        {
            var spawnPoints = wagon.Wagon.SpawnPoints;
            for (int i = 0; i < spawnPoints.Count && length < results.Length; i++)
            {
                results[length++] = new QTransform(spawnPoints[i].WorldPosition, spawnPoints[i].WorldRotation);
            }
        }

        results.Slice(0, length).Shuffle();
        return length;
    }

    protected override void OnAgentsSpawn(ReadOnlySpan<Agent> agents)
    {
        base.OnAgentsSpawn(agents);
        // When this is off, spawned agents join no crew and their despawn is not initialized here.
        if (m_addAgentsIntoCrew)
        {
            foreach (Agent a in agents)
            {
                m_crew.AddCrew(a.gameObject);
                a.Despawn.Initialize(m_spawner, m_definition.SpawnType, AgentDespawn.Mode.Wait);
            }
        }
    }

    /// <summary>
    /// Spawn points are handed out in order across all groups. Passing despawn true also gives the
    /// despawn the spawner and spawn type. The result reflects current positions, not whether the
    /// targets are reached.
    /// </summary>
    public bool LoadCrew(bool despawn = false)
    {
        int wagonIndex = GetFirstWagon(out var wagon);
        int spawnPointIndex = 0;
        foreach (var group in Groups)
        {
            group.AgentList.RemoveDead();
            foreach (Agent a in group.Agents) 
            {
                if (despawn)
                {
                    a.Despawn.Initialize(m_spawner, m_definition.SpawnType, AgentDespawn.Mode.Wait);
                }
                else
                {
                    a.Despawn.Initialize(AgentDespawn.Mode.Wait);
                }
                
                a.Despawn.ClearTarget();
                // If no wagon has spawn points, targets stay cleared and despawn is not enabled.
                if (wagon != null)
                {
                    SetDespawnPoint(a, ref wagon, ref wagonIndex, ref spawnPointIndex);
                    a.Despawn.enabled = true;
                }
            }
        }

        return IsCrewLoaded();
    }

    /// <summary>
    /// Returns -1 and a null wagon when no wagon has any spawn point.
    /// </summary>
    private int GetFirstWagon(out Wagon wagon)
    {
        int i = 0;
        // find first wagon with spawn point
        while (i < m_train.Wagons.Wagons.Count)
        {
            if (m_train.Wagons[i].Wagon.SpawnPoints.Count > 0)
            {
                wagon = m_wagons.Wagons[i].Wagon;
                return i;
            }
            i++;
        }

        wagon = null;
        return -1;
    }

    /// <summary>
    /// Consecutive calls advance through the points and wrap across wagons. With 2, 0 and 3 points,
    /// agents one and two go to wagon 0, wagon 1 is skipped, agents three to five go to wagon 2,
    /// and the sixth wraps back to wagon 0.
    /// </summary>
    private void SetDespawnPoint(Agent agent, ref Wagon wagon, ref int wagonIndex, ref int spawnPointIndex)
    {
        // iterate over spawn points - we assume that not all wagons have spawn points, and some have more than others
        while (spawnPointIndex >= wagon.SpawnPoints.LocalTransforms.Length)
        {
            wagonIndex = (wagonIndex + 1) % m_wagons.WagonCount;
            wagon = m_wagons[wagonIndex].Wagon;
            spawnPointIndex = 0;
        }

        var spawn = wagon.SpawnPoints.LocalTransforms[spawnPointIndex++];
        Vector3 position = spawn.Position;
        // The target is relative to the wagon, so points held under a different transform are
        // converted into wagon space first.
        if (wagon.SpawnPoints.transform != wagon.transform)
        {
            position = wagon.transform.InverseTransformPoint(wagon.SpawnPoints.transform.TransformPoint(spawn.Position));
        }
        
        agent.Despawn.SetTarget(wagon.transform, position, agent.Target.Radius * 0.5f);
    }
    
    private bool IsCrewLoaded()
    {
        foreach (var group in Groups)
        {
            group.AgentList.RemoveDead();
            foreach (var agent in group.Agents)
            {
                // Inactive agents are ignored, and a single active agent outside the wagons makes
                // the result false.
                if (agent.gameObject.activeSelf && m_wagons.Contains(agent.transform.position) == false)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private void OnStateChanged()
    {
        // Only while this component is active and enabled.
        if (this.isActiveAndEnabled && m_train.State == TrainState.Deploy)
        {
            foreach (CrewGroup g in Groups)
            {
                g.AgentList.RemoveDead();
                g.Definition.GroupType.InitializeAgents(g.Agents, Context);
            }
        }
    }

    void IPersistentBehaviourBase<DataDrillshipCrew>.Save(DataDrillshipCrew data)
    {
        // The drillship fields are written into the same object that the base crew save then
        // fills.
        data.InitialSpawnCount = m_initialSpawnCount;
        data.Definition = m_definition;
        ((IPersistentBehaviourBase<DataCrew>)this).Save(data);
    }

    void IPersistentBehaviourLateLoad<DataDrillshipCrew>.LateLoad(DataDrillshipCrew data)
    {
        // Groups are rebuilt from the saved definition before the base crew data is loaded.
        m_initialSpawnCount = data.InitialSpawnCount;
        InitializeGroups(data.Definition);
        ((IPersistentBehaviourLateLoad<DataCrew>)this).LateLoad(data);
    }
}

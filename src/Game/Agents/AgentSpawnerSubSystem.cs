/*
 * Tracks the registered agent spawners in an ordered set and, for each agent prefab, how many
 * registered spawners list it among their preferred prefabs. Register and Unregister keep both in
 * step. TrySpawn and TryGetDespawn scan the set in order for a spawner of the requested spawn type
 * and move the one they pick to the end, so later searches try the other matching spawners first.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary> Holds a reference to all agent spawners in the scene and allows spawning and despawning agents. </summary>
public class AgentSpawnerSystem : MonoBehaviour
{
    private OrderedHashSet<AgentSpawner> m_spawners = new(8);
    /// <summary>
    /// Keyed by the Agent component of each preferred prefab; a count above zero means at least one
    /// registered spawner prefers that prefab.
    /// </summary>
    private Dictionary<Agent, int> m_prefabSpawners = new(32);

    public OrderedHashSet<AgentSpawner>.Reader Spawners => m_spawners.Items;

    public void Register(AgentSpawner agentSpawner)
    {
        m_spawners.Add(agentSpawner);

        // Update prefab spawner count.
        foreach (GameObject go in agentSpawner.PreferredPrefabs)
        {
            if (go.TryGetComponent(out Agent instance))
            {
                m_prefabSpawners[instance] = m_prefabSpawners.GetValueOrDefault(instance) + 1;
            }
            else
            {
                Debug.LogError("Agent spawner contains a non-agent prefab in Preferred Prefabs!");
            }
        }
    }

    public void Unregister(AgentSpawner agentSpawner)
    {
        // Update prefab spawner count.
        foreach (GameObject go in agentSpawner.PreferredPrefabs)
        {
            if (go.TryGetComponent(out Agent instance))
            {
                m_prefabSpawners[instance] = m_prefabSpawners.GetValueOrDefault(instance) - 1;
            }
            else
            {
                Debug.LogError("Agent spawner contains a non-agent prefab in Preferred Prefabs!");
            }
        }

        m_spawners.Remove(agentSpawner);
    }

    public bool TryGetDespawn(SpawnType spawnType, out AgentSpawner agentSpawner)
    {
        foreach (var spawner in m_spawners)
        {
            if (spawner.SpawnType == spawnType)
            {
                agentSpawner = spawner;
                // Rotates the chosen spawner to the back of the order, spreading repeated requests
                // across spawners of the same type.
                m_spawners.MoveLast(spawner);
                return true;
            }
        }

        agentSpawner = null;
        return false;
    }

    public bool TrySpawn(Agent prefab, SpawnType spawnType, out Agent instance)
    {
        bool hasPreferredPrefabs = m_prefabSpawners.GetValueOrDefault(prefab) > 0;

        foreach (var spawner in m_spawners)
        {
            if (spawner.SpawnType == spawnType)
            {
                // A prefab that some spawner prefers may only come from spawners that list it; any
                // other prefab may only come from spawners with no preferred prefabs. Example: if
                // spawner A prefers X and B has none, X is tried only at A and Y only at B.
                bool canSpawn = hasPreferredPrefabs ? spawner.PreferredPrefabs.Contains(prefab.gameObject) :
                                                      spawner.PreferredPrefabs.Count == 0;

                if (canSpawn && spawner.TrySpawn(prefab.gameObject, out GameObject go))
                {
                    m_spawners.MoveLast(spawner);
                    return go.TryGetComponent(out instance);
                }
            }
        }

        instance = null;
        return false;
    }
}

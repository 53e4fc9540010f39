/*
 * On the server, keeps at most one Prefab structure spawned at a randomly picked free location
 * when the island enters its normal state, and packs tracked structures when it enters the
 * before-eruption state. Start seeds the tracked list with structures already parented under the
 * spawner locations. Spawn does nothing while that list is non-empty. ClearSpawned drops destroyed
 * entries before each spawn or hide.
 */
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// DEBUG used for spawning structures in empty structureLocation
/// </summary>
public class PrototypeStructureAgenda : IslandBehaviour
{
    public Structure Prefab;
    public StructureLocation[] Spawners;

    private List<Structure> m_spawned = new List<Structure>();
    private List<Structure> m_tmpToDelete = new List<Structure>();

    private void Start()
    {
        m_spawned.Clear();
        foreach (var spawner in Spawners)
        {
            var children = spawner.GetComponentsInChildren<Structure>().ToList();
            m_spawned.AddRange(children);
        }   
    }

    public override void OnStateChanged(Island island)
    {
        if (!UnityEngine.Networking.NetworkServer.active)
            return;

        if (Island.CurrentState == Island.Current.NormalState)
        {
            Spawn();
        }
        else if (Island.CurrentState == Island.Current.BeforeEruptionState)
        {
            Hide();
        }
    }

    [Button(ButtonFlags.CallInPlayMode)]
    public void Spawn()
    {
        if (UnityEngine.Networking.NetworkServer.active && m_spawned.Count == 0 && Prefab != null)
        {
            ClearSpawned();

            // A location is free when its Structure is null; the query is lazy, so Count and
            // ElementAt each enumerate it again.
            var locations = Spawners.Where(l => l.Structure == null);
            var countOfAvailableSpawnLocations = locations.Count();
            if (countOfAvailableSpawnLocations == 0)
                return;

            // The integer Random.Range excludes its maximum, so with 3 free locations the index is
            // 0, 1 or 2.
            var returnPoint = locations.ElementAt(Random.Range(0, countOfAvailableSpawnLocations));

            // Parenting to the location puts the new structure among that location's children,
            // where Start's search finds it.
            var spawned = Instantiate(Prefab, returnPoint.transform.position, returnPoint.transform.rotation, returnPoint.transform);
            m_spawned.Add(spawned);
        }
    }

    [Button(ButtonFlags.CallInPlayMode)]
    public void Hide()
    {
        if (UnityEngine.Networking.NetworkServer.active && m_spawned.Count > 0)
        {
            ClearSpawned();
            // Packed structures stay in the list; they leave it only once ClearSpawned finds them
            // null.
            foreach (var toDelete in m_spawned)
            {
                toDelete.Pack();
            }
        }    
    }

    private void ClearSpawned()
    {
        // The index advances only when the entry is kept, so whatever lands at the same index
        // after a removal is checked too.
        for (var index = 0; index < m_spawned.Count;)
        {
            if (m_spawned[index] == null)
                m_spawned.RemoveAtFast(index);
            else
                index++;
        }
    }
}

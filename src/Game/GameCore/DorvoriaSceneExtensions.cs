using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Provide additional scene methods for zone system
/// </summary>
public static class DorvoriaSceneExtensions
{
    /// <summary>
    /// Find all objects of the specified type which can be spawned in one of active zones.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="scene">The scene.</param>
    /// <param name="origin">The position.</param>
    /// <param name="maxDistance">The maximum distance.</param>
    /// <param name="results">The results.</param>
    public static void FindAllInZones<T>(this Scene scene, Vector3 origin, float maxDistance, List<T> results) where T : Component
    {
        var components = scene.FindAll<T>(true);
        var zonesArray = scene.FindAll<Zone>(false);
        int zones = ActiveZonesAt(zonesArray, origin);
        float maxSqDist = maxDistance * maxDistance;

        foreach (var comp in components)
        {
            var pos = comp.transform.position;
            pos.y = origin.y; // project to the ground to avoid distance skewing
            if ((pos - origin).sqrMagnitude < maxSqDist &&
                zones == ActiveZonesAt(zonesArray, comp.transform.position))
            {
                results.Add(comp);
            }
        }
    }

    /// <summary>
    /// Find the closest possible object that is in an active zone
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="scene">The scene.</param>
    /// <param name="origin">The position.</param>
    /// <param name="alreadyFound">The already found.</param>
    public static T FindNextInZones<T>(this Scene scene, Vector3 origin, IEnumerable<T> alreadyFound) where T : Component
    {
        var components = scene.FindAll<T>(true);
        var zonesArray = scene.FindAll<Zone>(false);
        int zones = ActiveZonesAt(zonesArray, origin);

        float best = float.MaxValue;
        T bestResult = default;
        var hs = new HashSet<T>(alreadyFound);

        foreach (var comp in components)
        {
            var pos = comp.transform.position;
            pos.y = origin.y; // project to the ground to avoid distance skewing
            float dist = (pos - origin).sqrMagnitude;
            if (dist < best && !hs.Contains(comp) &&
                zones == ActiveZonesAt(zonesArray, comp.transform.position))
            {
                bestResult = comp;
                best = dist;
            }
        }
        return bestResult;
    }

    /// <summary>
    /// Retrieves zone layer mask at given position
    /// </summary>
    /// <param name="zones">The zones.</param>
    /// <param name="position">The position.</param>
    /// <returns></returns>
    static int ActiveZonesAt(Zone[] zones, Vector3 position)
    {
        int mask = 0;
        foreach (var zone in zones)
        {
            if (zone.Contains(position))
            {
                mask |= zone.LayerMask.value;
            }
        }
        return mask;

    }
}

/*
 * Wraps the UnitSpawner calls so that a null spawner falls back to local Unity work: plain
 * instantiation at the transform's pose, activating the object to spawn, and destroying or
 * deactivating it to despawn.
 */
using UnityEngine;

public static class UnitSpawnerExtensions
{
    public static Agent InstantiateSafe(this UnitSpawner spawner, Agent prefab, QTransform transform)
    {
        // Unity's overloaded equality also treats a destroyed spawner as null here.
        if (spawner == null)
            return Object.Instantiate(prefab, transform.Position, transform.Orientation);
        else
            return spawner.Instantiate(prefab, transform);
    }

    public static void SpawnSafe(this UnitSpawner spawner, Agent instance)
    {
        if (spawner != null)
            spawner.Spawn(instance);
        else
            instance.gameObject.SetActive(true);
    }

    public static void DespawnSafe(this UnitSpawner spawner, Agent instance, bool destroy = false)
    {
        if (spawner != null)
            spawner.Despawn(instance, destroy);
        else
        {
            if (destroy)
                Object.Destroy(instance.gameObject);
            else
                instance.gameObject.SetActive(false);
        }
    }
}

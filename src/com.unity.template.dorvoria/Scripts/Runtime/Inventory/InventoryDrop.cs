/*
 * Places and instantiates drop crates. It picks a crate prefab at random, weighted by each
 * prefab's Weight, from the global inventory config. It finds a spawn point with a sphere cast
 * ahead of a player or inside a grid container, and instantiates the prefab there without spawning
 * it on the network. AddItems fills an existing crate's inventory.
 */
using UnityEngine;

public static class InventoryDrop
{
    /// <summary>
    /// Returns null when no drop prefab is configured.
    /// </summary>
    public static DropCrate CreateForPlayer(Transform player)
    {
        DropCrate prefab = GetRandomDropPrefab();
        if (prefab == null)
        {
            return null;
        }
        return CreateForPlayer(player, prefab);
    }

    public static DropCrate CreateForPlayer(Transform player, DropCrate prefab)
    {
        QTransform transform = FindSpawnTransformForPlayer(player);
        return Object.Instantiate(prefab, transform.Position, transform.Orientation);
    }

    public static QTransform FindSpawnTransformForGrid(GridContainer grid, float spawnHeight = 1, float crateRadius = 0.25f)
    {
        // The origin starts at the grid's bottom face, is raised by spawnHeight, and is pushed
        // forward by half the depth extent minus the crate radius. The cast then runs forward for
        // the full depth extent. Example: extents.z 2 and radius 0.25 put the origin 0.75 forward
        // with a cast of 2.
        Vector3 origin = grid.WorldCenter - (grid.transform.up * grid.LocalBounds.extents.y) +
            (grid.transform.up * spawnHeight) + (grid.transform.forward * ((grid.LocalBounds.extents.z * 0.5f) - crateRadius));
        float castDistance = grid.LocalBounds.extents.z;
        return FindSpawnTransform(origin, grid.transform.forward, crateRadius, castDistance, grid.transform.rotation);
    }

    public static QTransform FindSpawnTransformForPlayer(Transform player, float spawnDistance = 1, float spawnHeight = 1, float crateRadius = 0.25f)
    {
        return FindSpawnTransform(player.position + (player.up * spawnHeight), player.forward, crateRadius, spawnDistance, player.rotation);
    }

    public static QTransform FindSpawnTransform(Vector3 origin, Vector3 direction, float castRadius, float castDistance, Quaternion rotation)
    {
        // Uses the hit point when the sphere strikes something on the tool raycast mask, ignoring
        // triggers; otherwise it uses the far end of the cast. The crate is turned 180 degrees
        // about world up from the given rotation.
        Vector3 position = Physics.SphereCast(origin, castRadius, direction, out RaycastHit hit, castDistance, Layers.MaskToolRaycast, QueryTriggerInteraction.Ignore) ?
            hit.point : (origin + (direction * castDistance));
        QTransform transform;
        transform.Position = position;
        transform.Orientation = Quaternion.AngleAxis(180, Vector3.up) * rotation;
        return transform;
    }

    public static DropCrate GetRandomDropPrefab()
    {
        DropCrate[] drops = GlobalConfig<InventoryConfig>.Value.DropPrefabs;
        if (drops.Length == 0)
        {
            return null;
        }
        // Example: weights 1 and 3 give a total of 4. A roll of 2.5 drops to 1.5 after the first
        // prefab and below zero after the second, so the second is picked. If rounding leaves the
        // roll positive, the last prefab is returned.
        float total = 0;
        foreach (DropCrate drop in drops)
        {
            total += drop.Weight;
        }
        float random = Random.value * total;
        DropCrate result = null;
        foreach (DropCrate drop in drops)
        {
            result = drop;
            random -= result.Weight;
            if (random <= 0)
            {
                break;
            }
        }
        return result;
    }

    public static void AddItems(this DropCrate crate, InventoryReader items)
    {
        Inventory inventory = crate.Inventory;
        foreach (InventoryItem item in items)
        {
            inventory.Add(item.Item, item.Stats, item.Amount);
        }
    }
}

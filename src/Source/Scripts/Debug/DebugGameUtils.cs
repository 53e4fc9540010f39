/*
 * Debug helpers that teleport a player to a landing site, find an item definition by name prefix
 * and install a module item onto a drillship. Installing by name resolves the item through
 * TryFindItem and then hands it to the definition overload. That overload picks one grid and a few
 * fixed starting placements, and TryPlace steps each placement along Z until the module fits in an
 * empty area and is spawned there.
 */
using System.Linq;
using UnityEngine;

internal static class DebugGameUtils
{
    /// <summary>
    /// Read from RuntimeAssetDatabase on each access.
    /// </summary>
    private static ArraySlice<ItemDefinition> Items
    {
        get => RuntimeAssetDatabase.Get<ItemDefinition>();
    }

    public static void TeleportPlayerToLandingSite(GameObject player, LandingSite landingSite)
    {
        Vector3 playerPosition;
        Quaternion playerRotation = Quaternion.identity;

        // With a patrol path that has waypoints, the player stands at the first waypoint facing
        // the landing site; otherwise the player is placed at the site itself with the identity
        // rotation.
        if (landingSite.TryGetComponent(out PatrolPath path) && path.Waypoints.Count > 0)
        {
            playerPosition = path.Waypoints.First().position;
            playerRotation = Quaternion.LookRotation((landingSite.transform.position - playerPosition).normalized);
        }
        else
        {
            playerPosition = landingSite.transform.position;
        }

        player.transform.SetPositionAndRotation(playerPosition, playerRotation);
    }

    /// <summary>
    /// Case-insensitive prefix match on asset names, where the first item in database order wins;
    /// an empty name therefore matches the first item.
    /// </summary>
    public static bool TryFindItem(string name, out ItemDefinition item)
    {
        int length = Items.Count;
        for (int i = 0; i < length; i++)
        {
            item = Items[i];
            if (item.name.StartsWith(name, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        item = null;
        return false;
    }

    public static bool InstallModule(Drillship drillship, string name)
    {
        return TryFindItem(name, out ItemDefinition itemDefinition)
            && InstallModule(drillship, itemDefinition);
    }

    public static bool InstallModule(Drillship drillship, ItemDefinition module)
    {
        // Uses the second-to-last grid, or grid 0 when there are fewer than two; for example, 5
        // grids give index 3.
        GridContainer grid = drillship.GetGrid(Mathf.Max(0, drillship.GridCount - 2));
        // Only the item's first module is placed; an item with no modules returns false.
        GridModule firstModule = module.GetModules().FirstOrDefault();
        if (firstModule != null)
        {
            // Modules whose exterior faces Back are tried at Y 12; all others are tried first at
            // the rightmost X and then at X 1 with RotationY 2.
            if (firstModule.ExteriorDirection == AxisFlags.Back)
            {
                GridPlacement topPlacement = new GridPlacement { X = 0, Y = 12, Z = 0, RotationY = 0 };
                if (TryPlace(grid, firstModule, topPlacement))
                {
                    return true;
                }
            }
            else
            {
                GridPlacement rightPlacement = new GridPlacement { X = (byte)(grid.SizeX - 1), Y = 0, Z = 0, RotationY = 0 };
                GridPlacement leftPlacement = new GridPlacement { X = 1, Y = 0, Z = 0, RotationY = 2 };
                if (TryPlace(grid, firstModule, rightPlacement) || TryPlace(grid, firstModule, leftPlacement))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool TryPlace(GridContainer grid, GridModule prefab, GridPlacement placement)
    {
        // Always starts from Z 0, whatever was passed in, and advances one cell at a time until
        // the placement is valid and its area is empty, or Z reaches SizeZ.
        placement.Z = 0;
        while (placement.Z < grid.SizeZ)
        {
            BoundsI bounds = placement.CalculateBounds(prefab.Size);
            if (GridModule.IsValidPlacement(grid.Size, placement, prefab.Size, prefab.ExteriorDirection)
                    && grid.IsAreaEmpty(bounds.Min, bounds.Size, true, false))
            {
                GridModule.Spawn(prefab, grid.transform, placement);
                return true;
            }

            placement.Z++;
        }

        return false;
    }
}

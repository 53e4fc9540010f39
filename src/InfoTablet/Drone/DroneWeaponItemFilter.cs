/*
 * Item filter that accepts a weapon item only if one of the configured turret drone prefabs uses
 * it and the base filter also accepts it.
 */
using UnityEngine;

public class DroneWeaponItemFilter : ItemFilterAsset
{
    [SerializeField] private HelperTurretDrone[] m_dronePrefabs = EmptyArray<HelperTurretDrone>.Value;

    public override bool Includes(ItemDefinition value)
    {
        return TryGetPrefab(value, out var _) && base.Includes(value);
    }

    public bool TryGetPrefab(ItemDefinition item, out HelperTurretDrone prefab)
    {
        // A linear search in which the first prefab whose WeaponItem matches wins.
        foreach (var drone in m_dronePrefabs)
        {
            if (drone.WeaponItem == item)
            {
                prefab = drone;
                return true;
            }
        }
        prefab = null;
        return false;
    }
}

/*
 * Replaces the incoming ammo stats entirely with the configured Stats, keeping only the incoming
 * Item.
 */
using UnityEngine;
using Unity.Mathematics;

public class WeaponStatsOverride : WeaponModification
{
    public AmmoStats Stats;

    public override void Apply(ref AmmoStats stats)
    {
        var ammo = stats.Item;
        stats = Stats;
        stats.Item = ammo;
    }
}

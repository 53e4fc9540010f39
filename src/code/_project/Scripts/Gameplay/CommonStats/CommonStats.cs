/*
 * Resolves a fixed set of stats by name from GameResources once, storing them as readonly instance
 * fields of the cached CommonStats instance. Callers reuse these references instead of looking the
 * stats up each time.
 */
using System;
using UnityEngine;


/// <summary>
/// Common used stats - lookup by name and cache to avoid GC alloc. Use GameResources to browse all game asset stats 
/// </summary>
public class CommonStats : RuntimeAssetCache<CommonStats>
{
    /// <summary>
    /// The attribute makes this run before the first scene loads, ahead of any scene script.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        // This causes the instance to be initialized early
        GC.KeepAlive(Version);
    }

    public static ItemStat GetItemStat(string name)
    {
        // Returns null when the name is missing or when the entry is not an ItemStat.
        return RuntimeAssetCache<GameResources>.Instance.PropertyLookup.GetValueOrDefault(name) as ItemStat;
    }

    public static PlayerStatDefinition GetPlayerStat(string name)
    {
        return RuntimeAssetCache<GameResources>.Instance.PlayerStatLookup.GetValueOrDefault(name);
    }

    /// <summary>
    /// Each key is the field's own name through nameof, so renaming a field changes which stat it
    /// looks up.
    /// </summary>
    public readonly ItemStat Health = GetItemStat(nameof(Health));
    public readonly ItemStat LoadedAmmo = GetItemStat(nameof(LoadedAmmo));
    public readonly ItemStat LoadedAmmoAmount = GetItemStat(nameof(LoadedAmmoAmount));
    public readonly ItemStat Rechargeable = GetItemStat(nameof(Rechargeable));
    public readonly ItemStat ChargeLevel = GetItemStat(nameof(ChargeLevel));
    public readonly ItemStat ItemTier = GetItemStat(nameof(ItemTier));
    public readonly ItemStat AutoInstallExclude = GetItemStat(nameof(AutoInstallExclude));
    public readonly ItemStat ProducerAlwaysAmount = GetItemStat(nameof(ProducerAlwaysAmount));

    /// <summary>
    /// A missing player stat leaves the field at the lookup's default.
    /// </summary>
    public readonly PlayerStatDefinition PlayTime = GetPlayerStat(nameof(PlayTime));
    public readonly PlayerStatDefinition EnergyProduced = GetPlayerStat(nameof(EnergyProduced));
    public readonly PlayerStatDefinition ModulesProduced = GetPlayerStat(nameof(ModulesProduced));
    public readonly PlayerStatDefinition OreMined = GetPlayerStat(nameof(OreMined));
    public readonly PlayerStatDefinition CoalMined = GetPlayerStat(nameof(CoalMined));
    public readonly PlayerStatDefinition TechMined = GetPlayerStat(nameof(TechMined));
    public readonly PlayerStatDefinition CogsKilled = GetPlayerStat(nameof(CogsKilled));
}

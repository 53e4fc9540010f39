/*
 * Holds one ItemStat reference per named stat, each looked up by name in
 * GameResources.Instance.PropertyLookup when an instance is constructed. A name with no entry, or
 * with an entry of another type, leaves that field null. The class derives from
 * RuntimeAssetCache<DynamicStats>, and Init runs at subsystem registration and only reads Version,
 * a member not declared in this class, so that the type stays referenced in builds.
 */
using System;
using UnityEngine;

public class DynamicStats : RuntimeAssetCache<DynamicStats>
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Init()
    {
        // Make reference to this class, otherwise it might be stripped to build in some cases
        GC.KeepAlive(Version);
    }

    /// <summary>
    /// Field initializers run in declaration order during construction, so GameResources.Instance
    /// and its lookup must be ready whenever an instance is created.
    /// </summary>
    public readonly ItemStat Armor = GetItemStat("Armor");
    public readonly ItemStat PlayerArmor = GetItemStat("PlayerArmor");
    public readonly ItemStat TracksSurfaceSpeed = GetItemStat("TracksSurfaceSpeed");
    public readonly ItemStat TracksUndergroundSpeed = GetItemStat("TracksUndergroundSpeed");
    public readonly ItemStat HullMaxTemperature = GetItemStat("HullMaxTemperature");
    public readonly ItemStat HullTemperatureFlow = GetItemStat("HullTemperatureFlow");
    public readonly ItemStat HullDamagePerDegree = GetItemStat("HullDamagePerDegree");
    public readonly ItemStat CoreSlotCount = GetItemStat("CoreSlotCount");
    public readonly ItemStat CoreMaxEnergy = GetItemStat("CoreMaxEnergy");
    public readonly ItemStat CoreBackupEnergy = GetItemStat("CoreBackupEnergy");
    public readonly ItemStat CoreInventoryCapacity = GetItemStat("CoreInventoryCapacity");
    public readonly ItemStat EngineSlotRequirement = GetItemStat("EngineSlotRequirement");
    public readonly ItemStat EngineSegmentCount = GetItemStat("EngineSegmentCount");
    public readonly ItemStat RepairKitHP = GetItemStat("RepairKitHP");
    public readonly ItemStat RepairKitSpeed = GetItemStat("RepairKitSpeed");
    public readonly ItemStat MaxUses = GetItemStat("MaxUses");
    public readonly ItemStat BuffLength = GetItemStat("BuffLength");
    public readonly ItemStat Damage = GetItemStat("Damage");
    public readonly ItemStat Healing = GetItemStat("Healing");
    public readonly ItemStat MaxHealth = GetItemStat("MaxHealth");
    public readonly ItemStat Range = GetItemStat("Range");
    public readonly ItemStat Spread = GetItemStat("Spread");
    public readonly ItemStat ProjectileCount = GetItemStat("ProjectileCount");
    public readonly ItemStat ExplosionRadius = GetItemStat("ExplosionRadius");
    public readonly ItemStat CoreSlotUsage = GetItemStat("CoreSlotUsage");
    public readonly ItemStat ModuleSize = GetItemStat("ModuleSize");
    public readonly ItemStat ModulePlacement = GetItemStat("ModulePlacement");
    public readonly ItemStat PackedArmor = GetItemStat("PackedArmor");
    public readonly ItemStat EnergyConsumption = GetItemStat("EnergyConsumption");
    public readonly ItemStat EnergyProduction = GetItemStat("EnergyProduction");
    public readonly ItemStat FuelEfficiency = GetItemStat("FuelEfficiency");
    public readonly ItemStat Storage = GetItemStat("Storage");
    public readonly ItemStat ProductionPoints = GetItemStat("ProductionPoints");

    public static ItemStat GetItemStat(string name)
    {
        // The as cast yields null instead of throwing when the stored entry is not an ItemStat.
        return GameResources.Instance.PropertyLookup.GetValueOrDefault(name) as ItemStat;
    }
}

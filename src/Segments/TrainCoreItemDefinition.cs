/*
 * Item definition for the drillship core part. It holds the slot count, energy capacity, inventory
 * size, boiler figures, the recipe categories it can produce without modules, and production
 * points per factory type. GetStats adds five of these values to the property set after the base
 * item stats, and GetProductionPoints looks up the points for one factory type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Train Core")]
public class TrainCoreItemDefinition : ItemDefinition, IStatsProvider
{
    public int     SlotCount               = 100;
    public int     MaxEnergy               = 400;
    public int     InventoryCapacity       = 24;

    public float   BoilerFuelEfficiency    = 500;
    public float   BoilerEnergyPerSecond   = 5;
    
    [NotNull]
    [Tooltip("Recipe categories which can be manufactured by drillship core (without any modules)")]
    public RecipeCategory[] ProductionCapabilities = EmptyArray<RecipeCategory>.Value;

    [Tooltip("Production points provided by drillship core")]
    public PointInfo[] Points = EmptyArray<PointInfo>.Value;
    public bool IsCoreOverride;

    public override void GetStats(PropertySet result)
    {
        base.GetStats(result);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.CoreSlotCount,       SlotCount);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.CoreMaxEnergy,       MaxEnergy);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.CoreInventoryCapacity, InventoryCapacity);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.FuelEfficiency,       BoilerFuelEfficiency);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.EnergyProduction,     BoilerEnergyPerSecond);
    }
    /// <summary>
    /// Returns the first entry whose factory type matches, so later duplicates are ignored; a
    /// factory type with no entry, or an empty array, yields 0.
    /// </summary>
    public int GetProductionPoints(FactoryType factoryType)
    {
        foreach (var pointInfo in Points)
        {
            if (pointInfo.FactoryType == factoryType)
            {
                return pointInfo.ProductionPoints;
            }
        }

        return 0;
    }

    [System.Serializable]
    public struct PointInfo 
    {
        [NotNull]
        public FactoryType FactoryType;
        public int         ProductionPoints; 
    }
}

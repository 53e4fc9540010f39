/*
 * Item definition for a hull part that reports armor, the temperature limit, the heating rate and
 * the damage per degree over the limit as stats after the base item stats. Here the values are
 * only copied into the property set; no temperature or damage computation happens in this class.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Train Hull")]
public class TrainHullItemDefinition : ItemDefinition
{
    [Tooltip("Armor as damage reduction ratio")]
    public float ArmorBonus;

    [Tooltip("Hull protects drillship against damage up to this temperature")]
    public float Temperature = 300;

    [Tooltip("How fast the hull heats up and cools down to environment temperature")]
    public float TemperatureFlow = 1;

    [Tooltip("How much damage is dealt to drillship per degree over Temperature")]
    public float DamagePerDegree = 1;

    public override void GetStats(PropertySet result)
    {
        base.GetStats(result);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.Armor, ArmorBonus);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.HullMaxTemperature, Temperature);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.HullTemperatureFlow, TemperatureFlow);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.HullDamagePerDegree, DamagePerDegree);
    }
}

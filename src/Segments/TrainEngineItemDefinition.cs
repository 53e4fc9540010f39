/*
 * Item definition for an engine part: the minimum core slot count needed to install it and how
 * many drillship segments it supports, both reported through GetStats after the base stats.
 */
using UnityEngine;

[CreateAssetMenu(menuName =  "Items/Train Engine")]
public class TrainEngineItemDefinition : ItemDefinition
{
    [Tooltip("Core slot count required to allow this upgrade to install")]
    public int          MinimumCoreSlotCount = 0;

    [Tooltip("How many drillship segments can this engine support")]
    public int          SegmentCount         = 1;

    public override void GetStats(PropertySet result)
    {
        base.GetStats(result);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.EngineSlotRequirement, MinimumCoreSlotCount);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.EngineSegmentCount, SegmentCount);
    }
}

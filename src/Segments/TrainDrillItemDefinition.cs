/*
 * Item definition for a drill part, listing the drillable cell materials and the drill prefabs;
 * its armor bonus is reported as the Armor stat on top of the base item stats.
 */
using UnityEngine;

[CreateAssetMenu(menuName =  "Items/Train Drill")]
public class TrainDrillItemDefinition : ItemDefinition
{
    public CellMaterial[]   Materials        = EmptyArray<CellMaterial>.Value;
    public GameObject[]     DrillPrefabs     = EmptyArray<GameObject>.Value;
    public GameObject[]     DrillPrefabTrashes = EmptyArray<GameObject>.Value;

    public float            ArmorBonus;

    public override void GetStats(PropertySet result)
    {
        base.GetStats(result);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.Armor, ArmorBonus);
    }
}

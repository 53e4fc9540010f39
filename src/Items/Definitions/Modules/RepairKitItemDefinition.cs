using UnityEngine;

/// <summary>Repair kit, used through the building tool to heal damaged modules (<see cref="BuildingSubtoolRepair"/>).</summary>
[CreateAssetMenu(menuName = "Items/Repair Kit")]
public class RepairKitItemDefinition : ItemDefinition
{
    [Tooltip("Health points one kit restores")]
    public float RepairHP = 100;

    [Tooltip("Health points restored per second")]
    public float RepairSpeed = 25;

    public override void GetStats(PropertySet result)
    {
        base.GetStats(result);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.RepairKitHP, RepairHP);
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.RepairKitSpeed, RepairSpeed);
    }
}

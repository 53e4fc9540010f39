/*
 * Carries one mining hit: the amount mined, the source object, the target inventory and the
 * world-space hit point.
 */
using UnityEngine;

public struct MineEvent
{
    public int MiningAmount;

    public GameObject Source;

    public Inventory TargetInventory;

    public Vector3 HitPoint;

    public MineEvent(int miningAmount, GameObject source, Inventory storage, Vector3 hitPoint)
    {
        MiningAmount = miningAmount;
        Source = source;
        TargetInventory = storage;
        HitPoint = hitPoint;
    }
}

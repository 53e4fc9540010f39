/*
 * Aggregate inventory whose members are added and removed by direct calls, and which answers every
 * ValidateTransfer check with false.
 */
using UnityEngine;

public class InventoryGroup : InventoryAggregate
{
    public void Add(Inventory inventory)
    {
        Register(inventory);
    }

    public void Remove(Inventory inventory)
    {
        Unregister(inventory);
    }

    public void RemoveAll()
    {
        UnregisterAll();
    }

    public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
    {
        return false;
    }
}

using UnityEngine;

/// <summary>Inventory a producer puts what it made into: players take items out of it but move none into it.</summary>
public class ProducerOutputInventory : Inventory
{
    public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
    {
        return target == this ? CooperativeResult.None : base.ValidateTransfer(source, target, user);
    }
}

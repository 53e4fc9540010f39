/*
 * On server pickup, adds the item to ItemMemory and sends a mining event only the first time, then
 * empties the pickup either way.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PhonographCylinder : Pickup
{
    protected override void ServerPickup(GameObject picker)
    {
        if (!TrackingBehaviour<ItemMemory>.Instance.KnownItems.Contains(Item))
        {
            TrackingBehaviour<ItemMemory>.Instance.AddKnownItem(Item);
            MiningEvent.SendRpc(picker.GetComponent<NetworkIdentity>(), Item, ItemAmount, picker.transform.position, MiningFlags.PlaySound);
        }

        SetItem(Item, 0);
    }
}

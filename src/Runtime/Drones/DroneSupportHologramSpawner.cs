/*
 * Sends the drone hologram to the delivery placement of the drone's current delivery call when one
 * is set, and otherwise to the base destination.
 */
using UnityEngine;

public class DroneSupportHologramSpawner : DroneHologramSpawner
{
    protected override VerticalPlacement? GetDestination()
    {
        if (Drone.TryGetModule(out HelperDroneModule module)
            && module.Call is DeliveryDroneCall call
            && call.DeliveryModule.DeliveryPlacement.HasValue)
        {
            return call.DeliveryModule.DeliveryPlacement.Value;
        }

        return base.GetDestination();
    }
}

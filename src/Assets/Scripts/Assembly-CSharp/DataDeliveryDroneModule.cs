/*
 * Data component holding a nullable VerticalPlacement delivery target for a drone module.
 */
using UnityEngine;

public class DataDeliveryDroneModule : DataComponent
{
    public VerticalPlacement? DeliveryTarget;
}

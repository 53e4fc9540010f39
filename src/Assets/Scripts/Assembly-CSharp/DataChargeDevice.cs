/*
 * Data component storing a device's charge level as a single float.
 */
using UnityEngine;

public class DataChargeDevice : DataComponent
{
    public float ChargeLevel;
}

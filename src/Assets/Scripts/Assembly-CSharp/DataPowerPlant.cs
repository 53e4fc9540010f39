/*
 * Data component storing a power plant's stored fuel energy.
 */
using UnityEngine;

public class DataPowerPlant : DataComponent
{
    public float StoredFuelEnergy;
}

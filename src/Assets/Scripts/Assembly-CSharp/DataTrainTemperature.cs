/*
 * Data component storing a train's current temperature.
 */
using UnityEngine;

public class DataTrainTemperature : DataComponent
{
    public float CurrentTemperature;
}

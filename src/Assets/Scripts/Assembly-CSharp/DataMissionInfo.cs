/*
 * Data component storing the remaining mission time as a float.
 */
using UnityEngine;

public class DataMissionInfo : DataComponent
{
    public float RemainingMissionTime;
}

/*
 * Data component holding an agent reference, remaining time and minimum distance for door closing.
 */
using UnityEngine;

public class DataDoorAgentClose : DataComponent
{
    public ObjectReference Agent;

    public float RemainingTime;

    public float MinimumDistance;
}

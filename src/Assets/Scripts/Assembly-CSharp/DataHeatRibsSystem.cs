/*
 * Data component saving the countdown phase of a heat ribs system.
 */
using UnityEngine;

public class DataHeatRibsSystem : DataComponent
{
    public float CountdownPhase;
}

/*
 * Data component storing an island's normalized time and current IslandState.
 */
using UnityEngine;

public class DataIsland : DataComponent
{
    public float NormalizedTime;

    public IslandState CurrentState;
}

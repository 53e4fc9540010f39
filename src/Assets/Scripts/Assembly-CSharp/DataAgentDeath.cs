/*
 * Data component holding one float, DeadTime, for an agent's death state.
 */
using UnityEngine;

public class DataAgentDeath : DataComponent
{
    public float DeadTime;
}

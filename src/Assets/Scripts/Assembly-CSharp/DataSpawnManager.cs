/*
 * Data component recording whether agents are spawned and which agent references it holds.
 */
using UnityEngine;

public class DataSpawnManager : DataComponent
{
    public bool IsSpawned;

    public ObjectReference[] Agents;
}

/*
 * Data component holding a spawner's instance reference, timing values and opening flag.
 */
using UnityEngine;

public class DataAgentSpawner : DataComponent
{
    public ObjectReference SpawnedInstance;

    public float LastSpawnElapsed;

    public float ExtraCooldown;

    public bool IsOpening;
}

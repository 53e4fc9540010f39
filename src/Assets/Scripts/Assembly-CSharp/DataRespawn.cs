/*
 * Data component recording dying progress and whether its owner is fully dead.
 */
using UnityEngine;

public class DataRespawn : DataComponent
{
    public bool IsFullyDead;

    public float DyingProgress;
}

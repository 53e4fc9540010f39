/*
 * Data component storing the elapsed time of a despawn timer.
 */
using UnityEngine;

public class DataDespawnTimer : DataComponent
{
    public float ElapsedTime;
}

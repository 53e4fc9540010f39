/*
 * Data component storing the remaining time of a speed buff.
 */
using UnityEngine;

public class DataSpeedBuff : DataComponent
{
    public float RemainingBuffTime;
}

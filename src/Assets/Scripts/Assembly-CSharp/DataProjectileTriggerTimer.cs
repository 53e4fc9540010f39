/*
 * Data component storing the remaining time of a projectile trigger timer.
 */
using UnityEngine;

public class DataProjectileTriggerTimer : DataComponent
{
    public float RemainingTime;
}

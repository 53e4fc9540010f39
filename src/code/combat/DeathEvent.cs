/*
 * Carries the killer and damage type of a death.
 */
using UnityEngine;

public struct DeathEvent
{
    public readonly GameObject Killer;
    public readonly DamageType DamageType;

    /// <summary>
    /// Falls back to "&lt;null&gt;" when there is no killer, including a destroyed one.
    /// </summary>
    public string KillerName => Killer != null ? Killer.name : "<null>";

    public DeathEvent(GameObject killer, DamageType damageType)
    {
        Killer = killer;
        DamageType = damageType;
    }
}

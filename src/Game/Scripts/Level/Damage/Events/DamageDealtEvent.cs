/*
 * Plain data record for damage applied to a Health target: where it landed, how much, with which
 * hit modifier, and whether it killed.
 */
using UnityEngine;

public struct DamageDealtEvent
{
    public Health Target;
    public HitModifier Modifier;
    public Vector3 Position;
    public float Damage;
    public bool KillingBlow;

    public DamageDealtEvent(Health target, HitModifier modifier, Vector3 position, float damage, bool killingBlow)
    {
        Target = target;
        Modifier = modifier;
        Position = position;
        Damage = damage;
        KillingBlow = killingBlow;
    }
}

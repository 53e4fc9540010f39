/*
 * Scales the damage of events with the configured damage type by a multiplier, for example 20
 * times 0.5 gives 10.
 */
using UnityEngine;

public class DamageTypeModifier : HealthFilter
{
    [SerializeField]
    private DamageType m_damageType;
    [SerializeField]
    private float m_damageMultiplier = 1.0f;

    public override void OnDamage(ref DamageEvent damage)
    {
        if (damage.DamageType == m_damageType)
        {
            damage.Damage *= m_damageMultiplier;
        }
    }
}

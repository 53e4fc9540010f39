using System;
using UnityEngine;

[Serializable]
public struct HitStats
{
    /// <summary>
    /// The amount of damage caused.
    /// </summary>
    public float Damage;

    /// <summary>
    /// The type of damage caused
    /// </summary>
    public DamageType DamageType;

    /// <summary>
    /// The amount of noise created by the hit when hits a surface.
    /// </summary>
    public float Noise;

    /// <summary>
    /// The shot range.
    /// </summary>
    public float Range;

    /// <summary>
    /// The shot range with optimal damage.
    /// </summary>
    public float EffectiveRange;

    /// <summary>
    /// Damage multiplier at max range of ammo. At max effective range it is always 1.0.
    /// </summary>
    public float DamageAtRangeMult;

    /// <summary>
    /// The hit effect cased when shot lands.
    /// </summary>
    public WeaponEffect HitEffect;

    /// <summary>
    /// Implicitly converts <see cref="AmmoStats"/> to hit data.
    /// </summary>
    public static implicit operator HitStats(in AmmoStats stats)
    {
        return new HitStats
        {
            Damage = stats.Damage,
            DamageType = stats.DamageType,
            Noise = stats.Noise,
            Range = stats.Range,
            EffectiveRange = stats.EffectiveRange,
            DamageAtRangeMult = stats.DamageAtRangeMult,
            HitEffect = stats.HitEffect,
        };
    }
}

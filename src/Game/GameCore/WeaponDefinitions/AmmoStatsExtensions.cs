/*
 * Adds spread, damage falloff over distance, and range checks to ammo and hit stats.
 */
using UnityEngine;

public static class AmmoStatsExtensions
{
    public static Vector3 ApplySpread(in this AmmoStats stats, Vector3 direction)
    {
        // The deviation is up to half the spread, scaled by one random value, with a second random
        // value passed along.
        return direction.Deviate(0.5f * stats.Spread * UnityEngine.Random.value, UnityEngine.Random.value);
    }

    public static float CalculateDamage(in this HitStats stats, float distance)
    { 
        // Damage is full up to EffectiveRange, then blends toward DamageAtRangeMult at Range. For
        // example, damage 10, effective range 20, range 40 and a multiplier of 0.5 give 7.5 at
        // distance 30. InverseLerp clamps, so any distance beyond Range keeps the multiplier.
        return stats.Damage * Mathf.Lerp(1.0f, stats.DamageAtRangeMult, Mathf.InverseLerp(stats.EffectiveRange, stats.Range, distance));
    }

    public static bool InRange(in this AmmoStats stats, Vector3 hitSource, Vector3 hitPoint, float extraRange = 0.0f)
    { 
        // Comparing squared distances avoids a square root; a point exactly at the range counts as
        // out of range.
        return (hitSource - hitPoint).sqrMagnitude < (stats.Range + extraRange).Square();
    }

    public static bool InRange(in this AmmoStats stats, Vector3 hitSource, Transform hitTarget, Vector3 hitLocalOffset, out Vector3 worldHit)
    {
        worldHit = hitTarget.TransformPoint(hitLocalOffset);
        return stats.InRange(hitSource, worldHit);
    }
}

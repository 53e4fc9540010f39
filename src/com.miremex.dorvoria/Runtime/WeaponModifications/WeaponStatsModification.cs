/*
 * Scales a weapon's ammo stats by per-field multipliers, where 1 leaves a stat unchanged. Apply
 * changes the stats in place through a ref parameter. Several modifications applied one after
 * another therefore multiply together; for example, two modifications with DamageMultiplier 1.5
 * give 2.25 times the damage. Nothing changes while the component is inactive or disabled.
 */
using UnityEngine;
using Unity.Mathematics;

public class WeaponStatsModification : WeaponModification
{
    public float DamageMultiplier = 1;
    public float SpreadMultiplier = 1;
    
    public float RecoilVerticalMultiplier = 1;
    public float RecoilHorizontalMultipler = 1;
    public float RecoilFirstShotMultiplier = 1;
    public float RecoilMinimumBurstLengthMultiplier = 1;

    /// <summary>
    /// Applied to an integer count and rounded, so small values can reach zero pellets.
    /// </summary>
    public float ProjectileCountMultiplier = 1;
    public float RateOfFireMultiplier = 1;

    public float EffectiveRangeMultiplier = 1;
    public float RangeMultiplier = 1;

    public float MuzzleVelocityMultiplier = 1;
    public float GravityFactorMultiplier = 1;

    public float NoiseMultiplier = 1;

    /// <summary>
    /// One multiplier scales all six hip-fire accuracy values, bloom and maximum cone angle
    /// included; AimConeMultiplier does the same for aiming.
    /// </summary>
    public float HipConeMultiplier = 1;
    
    public float AimConeMultiplier = 1;

    void Start()
    {
    
    }

    public override void Apply(ref AmmoStats stats)
    {
        // Inactive or disabled modifications leave the stats untouched.
        if(isActiveAndEnabled)
        {
            stats.Damage *= DamageMultiplier;
            stats.Spread *= SpreadMultiplier;

            stats.Recoil.Vertical *= RecoilVerticalMultiplier;
            stats.Recoil.HorizontalMinMax *= RecoilHorizontalMultipler;
            stats.Recoil.FirstShotMultiplier *= RecoilFirstShotMultiplier;
            stats.Recoil.MinimumBurstLength *= RecoilMinimumBurstLengthMultiplier;

            // Mathf.RoundToInt rounds halves to even; for example, 5 × 0.5 = 2.5 gives 2
            // projectiles, and 1 × 0.4 gives 0.
            stats.ProjectileCount = Mathf.RoundToInt(stats.ProjectileCount * ProjectileCountMultiplier);
            stats.RateOfFire *= RateOfFireMultiplier;

            stats.EffectiveRange *= EffectiveRangeMultiplier;
            stats.Range *= RangeMultiplier;

            stats.MuzzleVelocity *= MuzzleVelocityMultiplier;
            stats.GravityFactor *= GravityFactorMultiplier;

            stats.Noise *= NoiseMultiplier;

            stats.HipAccuracy.Cone *= HipConeMultiplier;
            stats.HipAccuracy.ConeCrouch *= HipConeMultiplier;
            stats.HipAccuracy.ConeCrouchMoving *= HipConeMultiplier;
            stats.HipAccuracy.ConeMoving *= HipConeMultiplier;
            stats.HipAccuracy.Bloom *= HipConeMultiplier;
            stats.HipAccuracy.MaxConeAngle *= HipConeMultiplier;

            stats.AimAccuracy.Cone *= AimConeMultiplier;
            stats.AimAccuracy.ConeCrouch *= AimConeMultiplier;
            stats.AimAccuracy.ConeCrouchMoving *= AimConeMultiplier;
            stats.AimAccuracy.ConeMoving *= AimConeMultiplier;
            stats.AimAccuracy.Bloom *= AimConeMultiplier;
            stats.AimAccuracy.MaxConeAngle *= AimConeMultiplier;
        }
    }
}

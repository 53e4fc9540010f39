/*
 * Helpers for hit data. They test whether a hit on terrain landed above the ground, look up the
 * physics material for a hit, and spawn pooled hit effects. Effects use flags for a per-hit limit,
 * for parenting to the target and for rotation.
 */
using System;
using UnityEngine;

/// <summary>
/// Extension methods for <see cref="HitData"/>
/// </summary>
public static class WeaponHitExtensions
{
    public static bool IsTreeHit(this in HitData data)
    {
        const float threshold = 0.06f;

        // A terrain collider hit more than 0.06 m above the terrain height counts as a tree.
        // Example: ground at 5.00 with a hit at 5.10 is a tree, and a hit at 5.05 is not.
        if (!(data.Collider is TerrainCollider t))
            return false;

        if (data.Position.y <= t.GetWorldPosition(data.Position) + threshold)
            return false;

        return true;
    }

    public static bool TryGetHitMaterial(this in HitData data, out PhysicsMaterial material)
    {
        // A HitTargetMaterial on the root takes priority over the collider's own shared material.
        if (data.Root.TryGetComponentSafe(out HitTargetMaterial targetMaterial))
        {
            material = targetMaterial.Material;
            return true;
        }

        if (data.Collider is Collider collider)
        {
            material = collider.sharedMaterial;
            return true;
        }

        material = null;
        return false;
    }

    public static PooledEffect Spawn(this PooledEffect effectPrefab, WeaponEffectFlags flags, GameObject hitTarget, Vector3 position, Vector3 direction, Vector3 normal, int hitIndex)
    {
        // Part of the flags stores a maximum hit count. Example: a value of 3 spawns effects for
        // hit indices 0 to 2 and skips the rest, and 0 means no limit.
        var maxHits = (int) (flags & WeaponEffectFlags.MaxHits);
        if (maxHits > 0 && hitIndex >= maxHits)
            return null;

        var rotation = CalculateRotation(flags, hitTarget, direction, normal);

        // With AsChild and a target, the effect is parented to the target so it moves with it.
        if (hitTarget != null && (flags & WeaponEffectFlags.AsChild) != 0)
            return effectPrefab.Instantiate(hitTarget.transform, position, rotation);
        return effectPrefab.Instantiate(position, rotation);
    }

    public static Quaternion CalculateRotation(WeaponEffectFlags flags, GameObject hitTarget, Vector3 hitDirection, Vector3 hitNormal)
    {
        Quaternion rotation;
        
        // The flags are checked in this order: reflected direction, hit direction, the target's
        // own rotation, and finally the surface normal.
        if ((flags & WeaponEffectFlags.ReflectedDirection) != 0)
            rotation = Quaternion.LookRotation(Vector3.Reflect(hitDirection, hitNormal));
        else if ((flags & WeaponEffectFlags.Direction) != 0)
            rotation = Quaternion.LookRotation(hitDirection);
        else if ((flags & WeaponEffectFlags.HitDirection) != 0 && hitTarget != null)
            rotation = hitTarget.transform.rotation;
        else
            rotation = Quaternion.LookRotation(hitNormal);

        // Without WorldUp, the effect gets a random spin around its forward axis.
        if ((flags & WeaponEffectFlags.WorldUp) == 0)
            rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, rotation.GetForward()) * rotation;

        return rotation;
    }
}

/*
 * Fires the weapon at its own user: HitTest always builds a self hit, and each fire applies it
 * through the serialized handlers.
 */
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Weapon receiver that damages player that held the weapon instead of hits.
/// </summary>
public class WeaponReceiverSelf : WeaponReceiver
{
    /// <summary>
    /// Starts as an empty array, so an unset field still gives Apply a non-null list.
    /// </summary>
    [NotNull]
    [SerializeField]
    [Tooltip("Hit handles are processes in order defined here")]
    private WeaponHitHandler[] m_hitHandlers = EmptyArray<WeaponHitHandler>.Value;

    protected override void OnFireInternal(in AmmoStats stats)
    {
        // Apply the hit
        if (HitTest(stats, out var hit))
        {
            HitHelper.Apply(ref hit, Weapon.netIdentity, m_hitHandlers);
        }
    }

    public override bool Aim(in AmmoStats stats, Transform target, Vector3 targetOffset, out Vector3 direction)
    {
        // Only the user's own transform can be aimed at, using its forward.
        if (Weapon.User != null && target == Weapon.User.transform)
        {
            direction = target.forward;
            return true;
        }

        direction = default;
        return false;
    }

    public override bool HitTest(in AmmoStats stats, out HitData hit)
    {
        // Never misses, so every fire applies a hit.
        HitHelper.SelfHit(Weapon, stats, out hit);
        return true;
    }
}

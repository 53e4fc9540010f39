/*
 * Resolves shots as instant ray hits. OnFireInternal casts one ray per ProjectileCount from the
 * user's aiming ray, each with its own spread. Every hit goes through HitHelper.Apply with the hit
 * handlers, which run in array order. HitTest casts one unspread ray with index 0 as a preview.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

/// <summary>
/// Uses raycast test on weapon fire.
/// </summary>
public class WeaponReceiverRaycast : WeaponReceiver
{
    [NotNull]
    [SerializeField]
    [Tooltip("Hit handles are processes in order defined here")]
    private WeaponHitHandler[] m_hitHandlers = EmptyArray<WeaponHitHandler>.Value;

    /// <summary>
    /// The ray runs past the weapon range: Range 50 with the default 3 casts 150 units.
    /// </summary>
    [SerializeField]
    [Tooltip("How long is the raycast compared to weapon range")]
    private float m_raycastLengthMultiplier = 3f;

    [SerializeField]
    [Tooltip("Perform precise hits on ragdoll")]
    private bool m_ragdollHits;

    protected override void OnFireInternal(in AmmoStats stats)
    {
        var ray = Weapon.User.AimingRay;
        for (int i = 0; i < stats.ProjectileCount; i++)
        {
            // Ray is a struct, so each pellet copies the unspread aiming ray and spread never
            // accumulates between pellets.
            var raycast = ray;
            raycast.direction = stats.ApplySpread(raycast.direction);

            // Hit agent
            if (HitHelper.RaycastHit(Weapon.User, Weapon, stats, raycast, stats.Range * m_raycastLengthMultiplier, i, Weapon.User.HitIgnoreRoot, m_ragdollHits, out var hit))
            {
                HitHelper.Apply(ref hit, Weapon.netIdentity, m_hitHandlers);
            }
        }
    }

    public override bool HitTest(in AmmoStats stats, out HitData hit)
    {
        // Same reach and ragdoll setting as a real shot, but with no spread and nothing applied.
        return HitHelper.RaycastHit(Weapon.User, Weapon, (HitStats)stats, Weapon.User.AimingRay, stats.Range * m_raycastLengthMultiplier, 0, Weapon.User.HitIgnoreRoot, m_ragdollHits, out hit);
    }
}

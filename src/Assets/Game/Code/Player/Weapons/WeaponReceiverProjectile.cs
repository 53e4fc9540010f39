/*
 * Fires ammo as physical projectiles instead of instant hits. On the server, OnFireInternal spawns
 * ProjectileCount pooled copies of the ammo's projectile prefab and raises ProjectileSpawned for
 * each one. SpawnProjectile aims each copy through the prefab's own Aim, gives it a
 * spread-adjusted muzzle velocity and a running burst index, and then network-spawns it. Aim and
 * HitTest both hand off to the prefab; with no prefab, Aim falls back to the base receiver and
 * HitTest reports no hit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Spawns a <see cref="Projectile"/>. For hit-scans see <see cref="WeaponReceiverRaycast"/>.
/// </summary>
public class WeaponReceiverProjectile : WeaponReceiver
{
    /// <summary>
    /// Passed unchanged to every projectile this receiver spawns.
    /// </summary>
    [SerializeField]
    [Tooltip("Spawn angular velocity in rad/s")]
    private Vector3 m_spawnAngularVelocity = Vector3.zero;

    /// <summary>
    /// Optional muzzle point; when unset, both spawn position and aim origin come from the user's
    /// AimOrigin.
    /// </summary>
    [SerializeField]
    private Transform m_spawnTransform;

    public event Action<GameObject> ProjectileSpawned;

    public Transform SpawnTransform => m_spawnTransform;

    /// <summary>
    /// Counts projectiles since the last pause longer than the burst window, and is incremented per
    /// projectile, so one shot of 8 pellets advances it by 8.
    /// </summary>
    private int m_burstIndex;
    private float m_lastShot;

    protected override void OnFireInternal(in AmmoStats stats)
    {
        // Processed only on dedicated server and host!
        if (!NetworkServer.active)
        {
            // Clients do nothing here; projectiles exist only through the server's
            // NetworkServer.Spawn.
            return;
        }

        // Spawn each projectile
        if (stats.ProjectilePrefab != null)
        {
            // A ProjectileCount of zero spawns nothing and raises no event.
            for (int i = 0; i < stats.ProjectileCount; i++)
            {
                var projectileGo = SpawnProjectile(stats, i);
                ProjectileSpawned?.Invoke(projectileGo);
            }
        }
        else
        {
            var itemName = stats.Item != null ? stats.Item.name : "<null>";
            Debug.LogError("WeaponReceiverProjectile is trying to spawn projectile, but there's no ProjectilePrefab in AmmoStats, Item: " + itemName, gameObject);
            return;
        }
    }

    protected virtual GameObject SpawnProjectile(in AmmoStats stats, int projectileIndex)
    {
        // The burst window is three shot intervals: RateOfFire 10 gives 1/10*3 = 0.3 s, and a
        // longer gap restarts the index at 0. With RateOfFire 0 the window is +Infinity, so the
        // index never resets.
        var time = 1f / stats.RateOfFire * 3f;
        if (Time.time - m_lastShot > time)
        {
            m_burstIndex = 0;
        }

        var position = m_spawnTransform != null ? m_spawnTransform.position : Weapon.User.AimOrigin.Position;
        // This direction has no spread and only sets the spawn rotation; spread is applied to the
        // velocity alone.
        var direction = CalculateAim(Weapon.User.AimTarget, stats);

        var projectile = stats.ProjectilePrefab.Pooled.Instantiate(position, Quaternion.LookRotation(direction));
        var spawnedProjectile = projectile.GetComponent<Projectile>();
        m_lastShot = Time.time;

        var targetTransform = Weapon.User != null ? Weapon.User.transform : Weapon.transform;
        // m_burstIndex++ passes the current value and then increments it; the velocity is the
        // spread direction times MuzzleVelocity.
        spawnedProjectile.Init(Weapon.User, Weapon, targetTransform, (HitStats)stats, stats.GravityFactor, m_burstIndex++, projectileIndex, stats.ApplySpread(direction) * stats.MuzzleVelocity, m_spawnAngularVelocity);
        // Init runs before the network spawn, so the projectile is configured before it is
        // spawned.
        NetworkServer.Spawn(projectile);

        return projectile;
    }

    private Vector3 CalculateAim(Vector3? aimTarget, in AmmoStats stats)
    {
        // Aim to target
        if (aimTarget != null && Aim(stats, null, aimTarget.Value, out var direction))
        {
            return direction;
        }

        // Used when there is no aim target or the prefab's Aim reports failure.
        return Weapon.User.AimOrigin.Forward;
    }

    public override bool Aim(in AmmoStats stats, Transform target, Vector3 targetOffset, out Vector3 direction)
    {
        // No projectile? No aim!
        if (stats.ProjectilePrefab == null)
        {
            // Without a prefab there is nothing to aim with, so base receiver behaviour is used.
            return base.Aim(stats, target, targetOffset, out direction);
        }

        // Aiming starts from the muzzle when it is set, matching the spawn position chosen in
        // SpawnProjectile.
        QTransform origin = m_spawnTransform != null ? m_spawnTransform : Weapon.User.AimOrigin;
        return stats.ProjectilePrefab.Aim(stats, origin.Position, target, targetOffset, out direction);
    }

    public override bool HitTest(in AmmoStats stats, out HitData result)
    {
        // No projectile? No hits!
        if (stats.ProjectilePrefab == null || !stats.ProjectilePrefab.HitTest(stats, Weapon.User.AimingRay, Weapon.User.HitIgnoreRoot, out var length, out var contact))
        {
            // Covers both a missing prefab and a prefab test that found nothing.
            result = default;
            return false;
        }

        result = new HitData(Weapon.User, Weapon, (HitStats)stats, contact, Weapon.User.AimingRay.direction, length);
        return true;
    }
}

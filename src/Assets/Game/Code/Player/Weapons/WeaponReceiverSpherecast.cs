/*
 * Resolves a shot with a single sphere cast along the user's aiming ray. OnFireInternal spreads
 * the direction, tests it, and passes any hit through the handlers in order; HitTest uses the
 * unspread ray. Results go into a static 32-entry buffer shared by every instance, and the closest
 * hit not under the user's HitIgnoreRoot is kept. Only the entries just written are cleared after
 * each query.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary>
/// A weapon that uses sphere cast for hit tests and aiming.
/// </summary>
public class WeaponReceiverSpherecast : WeaponReceiver
{
    [NotNull]
    [SerializeField]
    [Tooltip("Hit handles are processes in order defined here")]
    private WeaponHitHandler[] m_hitHandlers = EmptyArray<WeaponHitHandler>.Value;

    [SerializeField]
    [Tooltip("Radius of sphere cast")]
    [FormerlySerializedAs("SphereCastRadius")]
    private float m_sphereCastRadius = 0.5f;

    /// <summary>
    /// Set in Awake from this object's own scene, so casts query that scene's physics.
    /// </summary>
    private PhysicsScene m_physics;
    /// <summary>
    /// At most 32 hits are reported per cast.
    /// </summary>
    private static RaycastHit[] m_hits = new RaycastHit[32];

    public PhysicsScene Physics => m_physics;

    protected virtual void Awake()
    {
        m_physics = gameObject.scene.GetPhysicsScene();
    }

    protected override void OnFireInternal(in AmmoStats stats)
    {
        var ray = GetRaycast(stats.Range);
        ray.Direction = stats.ApplySpread(ray.Direction);

        // Apply the hit
        if (HitTest(stats, ray, out var result))
        {
            HitHelper.Apply(ref result, Weapon.netIdentity, m_hitHandlers);
        }
    }

    private RaycastData GetRaycast(float maxRange)
    {
        var aim = Weapon.User.AimingRay;
        return new RaycastData()
        {
            Origin = aim.origin,
            Direction = aim.direction,
            Distance = maxRange - m_sphereCastRadius
        };
    }

    public override bool HitTest(in AmmoStats stats, out HitData hit)
    {
        return HitTest(stats, GetRaycast(stats.Range), out hit);
    }

    private bool HitTest(in AmmoStats stats, RaycastData ray, out HitData result)
    {
        var hitCount = Physics.SphereCast(ray.Origin, m_sphereCastRadius, ray.Direction, m_hits, ray.Distance, Layers.MaskPhysicalObject, QueryTriggerInteraction.Ignore);
        if (m_hits.TryFilterClosest(hitCount, Weapon.User.HitIgnoreRoot, out var hit))
        {
            // Cleared on both paths so the shared buffer keeps no collider references from this
            // query.
            Array.Clear(m_hits, 0, hitCount);
            result = new HitData(Weapon.User, Weapon, hit, ray.Direction, stats, 0);
            return true;
        }

        Array.Clear(m_hits, 0, hitCount);
        result = default;
        return false;
    }

    private void OnDrawGizmosSelected()
    {
        if (Weapon != null && Weapon.User != null)
        {
            // Shows the start and end spheres of the cast for the currently loaded ammo.
            var ray = GetRaycast(Weapon.Reloader.LoadedAmmo.Range);
            Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
            Gizmos.DrawSphere(ray.Origin, m_sphereCastRadius);
            Gizmos.DrawSphere(ray.Origin + ray.Direction * ray.Distance, m_sphereCastRadius);
        }
    }
}

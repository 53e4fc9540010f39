/*
 * On the server, a hit explodes at this component's position. A host spawns the effect itself, all
 * clients are told by RPC, and then DealExplosionDamage runs. That method alerts enemies and
 * collects colliders in the sphere, keeping convex colliders under a hit target. It sorts them
 * nearest first and keeps the first visible collider for each target. For every kept target it
 * builds HitData with damage that falls off with distance, runs the extra effects and any hit
 * modifier, and raises damage events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rock;
using Rock.Attributes;
using Rock.Collections;
using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Spawns explosion which deals damage to nearby units. Explosion hit effects only apply to the source hit target.
/// </summary>
public class WeaponHitExplosion : WeaponHitHandler, IStatsProvider
{
    [SerializeField, Tooltip("Explosion radius")]
    private float m_radius = 4;
    /// <summary>
    /// The multiplier falls linearly from 1 at the epicenter to this value at the radius.
    /// </summary>
    [SerializeField, Tooltip("Damage multiplier at radius from epicenter")]
    private float m_edgeDamage = 0.5f;
    [NotNull, SerializeField, Tooltip("Extra effects dealt together with explosion damage, applied to filtered explosion hits (eg. visibility checks)")]
    private WeaponHitHandler[] m_extraEffects = EmptyArray<WeaponHitHandler>.Value;

    [SerializeField]
    private PooledEffect m_explosionEffect;

    /// <summary>
    /// A static RPC descriptor that makes the receiving component spawn the effect at the sent
    /// position and rotation.
    /// </summary>
    private static readonly RpcCall<WeaponHitExplosion, Vector3, Quaternion> m_rpcSpawnEffect = new RpcCall<WeaponHitExplosion, Vector3, Quaternion>((comp, data) => comp.OnRpcSpawnEffect(data.Item1, data.Item2));

    public override bool Handle(ref HitData hitData)
    {
        if (isServer)
        {
            if (m_explosionEffect != null)
            {
                // A host is both server and client, so it spawns the effect itself here.
                if(isClient)
                    m_explosionEffect.Instantiate(transform.position, transform.rotation);
                m_rpcSpawnEffect.CallRpc(this, transform.position, transform.rotation);
            }

            // Damage is computed only on the server. Returning false means that, in a handler list
            // like the extra-effects loop below, the handlers after this one still run.
            DealExplosionDamage(transform.position, hitData.Direction, m_radius, m_edgeDamage, hitData.Source, hitData.Weapon, hitData.Root, hitData.Stats, m_extraEffects);
        }
        return false;
    }

    private void OnRpcSpawnEffect(Vector3 position, Quaternion rotation)
    {
        m_explosionEffect.Instantiate(position, rotation);
    }

    /// <summary>
    /// Shared static buffers. The overlap query fills at most 256 colliders, and any colliders
    /// beyond that are not seen.
    /// </summary>
    private static Collider[] m_tmp = new Collider[256];
    private static HashSet<Component> m_targets = new HashSet<Component>(256);
    private static List<HitInfo> m_tmpHits = new List<HitInfo>(256);
    private static List<HitInfo> m_tmpFilteredHits = new List<HitInfo>(256);

    public static void DealExplosionDamage(Vector3 position, Vector3 direction, float radius, float edgeDamageRatio, ToolUser source, Weapon weapon, GameObject directHitRoot, in HitStats stats, ArrayReader<WeaponHitHandler> extraEffects)
    {
        if (source != null)
        {
            EnemyAlerts.AddAlert(position, stats.Noise, source.GetSelfTarget());
        }

        using (var results = new ArrayResult<Collider>(m_tmp, Physics.OverlapSphereNonAlloc(position, radius, m_tmp, Layers.MaskPhysicalObject, QueryTriggerInteraction.Ignore)))
        using (m_targets.Temporary())
        using (m_tmpHits.Temporary())
        using (m_tmpFilteredHits.Temporary())
        {
            // Collect candidates
            foreach (var p in results)
            {
                // Only convex colliders are used, because ClosestPoint gives a reliable surface
                // point only for convex shapes.
                if (p.IsConvex())
                {
                    var comp = p.GetComponentInParent<IHitTarget>() as Component;
                    if (comp != null)
                    {
                        var hit = new HitInfo
                        {
                            Collider = p,
                            Component = comp,
                            HitPoint = p.ClosestPoint(position)
                        };

                        var offset = position - hit.HitPoint;
                        hit.Distance = offset.magnitude;

                        // When the epicenter lies inside a collider, ClosestPoint returns the
                        // epicenter, so the distance is 0 and CanHitTarget treats it as visible
                        // without a raycast.
                        if(hit.Distance < radius)
                            m_tmpHits.Add(hit);
                    }
                }
            }

            // Closest first.
            m_tmpHits.Sort();

            // Explosion visibility test.
            var timer = TimeOffset.Now;
            // Because the list is sorted nearest first, each target keeps its closest visible
            // collider. Example: colliders at 1 m and 3 m on the same target keep the 1 m one, or
            // the 3 m one if the 1 m one is blocked.
            foreach (var candidate in m_tmpHits)
            {
                var dir = (candidate.HitPoint - position) / candidate.Distance;

                if (!m_targets.Contains(candidate.Component) && CanHitTarget(position, dir, candidate.Distance, candidate.Collider))
                {
                    m_targets.Add(candidate.Component);
                    m_tmpFilteredHits.Add(candidate);
                }
            }

            if (DevSettings.Instance.DebugWeapons)
                Debug.Log($"Processed {results.Count} explosion visibility checks in {timer.Elapsed.Milliseconds:0.000} ms, hits:\r\n" +
                          $"{m_tmpFilteredHits.Select(s => $"{s.Component.name}: {s.Distance:0.00} m").JoinStringOrDefault("\r\n")}\r\n");

            // HitIndex starts at -1 and goes up before each target, so the targets get 0, 1, 2 and
            // so on.
            var hitData = new HitData
            {
                Barycentric = default,
                HitIndex = -1,
                Source = source,
                Stats = stats,
                Weapon = weapon,
            };
            
            foreach (var p in m_tmpFilteredHits)
            {
                var health = p.Component.TryGetComponentSafe<Health>();
                // Death is recorded before damage, so DamageDealtEvent is raised only for targets
                // that were alive before this explosion.
                var wasDead = health == null || health.IsDead;

                // Example: with radius 4, edge 0.5 and distance 2, Lerp(1, 0.5, 0.5) gives 0.75,
                // so 100 damage becomes 75.
                var distanceMul = Mathf.Lerp(1f, edgeDamageRatio, p.Distance / radius);

                hitData.Collider = p.Collider;
                hitData.Direction = direction;
                hitData.Distance = p.Distance;
                var posOffset = position - p.HitPoint;
                hitData.Normal = posOffset.normalized;
                hitData.Position = p.HitPoint;
                hitData.Root = p.Component.gameObject;
                // Damage is recomputed from the original stats for each target, so an effect's
                // damage change on one target does not carry over to the next.
                hitData.Stats.Damage = stats.Damage * distanceMul;

                // Every hit gets the Explosion flag; Direct is added only for the root that took
                // the direct hit.
                hitData.Flags = (hitData.Root == directHitRoot ? HitFlags.Direct : HitFlags.None) | HitFlags.Explosion;

                hitData.HitIndex++;
                foreach (var extra in extraEffects)
                {
                    // The first extra effect that returns true stops the rest for this target.
                    if (extra.Handle(ref hitData))
                        break;
                }

                // The modifier runs before the damage event, so any change it makes to the damage
                // is what gets dealt.
                if (hitData.Collider.TryGetComponentSafe(out HitModifier mod))
                    mod.OnHit(ref hitData);

                var sourceObj = source.GetGameObject();
                hitData.Root.Raise(new DamageEvent(hitData.Stats.Damage, stats.DamageType, hitData.Position, hitData.Normal, sourceObj, weapon));
                if (!wasDead && health != null)
                {
                    // The last argument reports whether this hit killed the target.
                    var e = new DamageDealtEvent(health, mod, hitData.Position, hitData.Stats.Damage, health == null || health.IsDead);
                    if(source != null)
                        source.gameObject.Raise(e);
                    if(weapon != null && weapon.isActiveAndEnabled)
                        weapon.gameObject.Raise(e);
                }

                if (DevSettings.Instance.DebugWeapons)
                    Debug.Log($"Explosion damage {stats.Damage:0.#}x{distanceMul:0.00}={stats.Damage * distanceMul:0.#}@{p.Distance:0.#}m from epicenter, final damage {hitData.Stats.Damage:0.#}\r\nDealt to {hitData.Root.name} at collider {hitData.Collider.name}", hitData.Source);
            }
        }
    }

    private static bool CanHitTarget(Vector3 position, Vector3 dir, float distance, Collider ignoreCollider)
    {
        // Within 0.1 m no ray is cast. Otherwise a hit on any collider other than the target's own
        // blocks the explosion.
        if (distance > 0.1f)
        {
            var hits = position.Raycast(dir, distance, Layers.MaskExplosionVisibility);
            using var hitsEnumerator = hits.GetEnumerator();
            while (hitsEnumerator.MoveNext())
            {
                if (hitsEnumerator.Current.collider != ignoreCollider)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Sorting compares only the distance to the closest point.
    /// </summary>
    private struct HitInfo : IComparable<HitInfo>
    {
        public Collider Collider;
        public Component Component;
        public Vector3 HitPoint;
        public float Distance;

        public int CompareTo(HitInfo other)
        {
            return Distance.CompareTo(other.Distance);
        }
    }


    /// <summary>
    /// Reports the explosion radius as a stat.
    /// </summary>
    void IStatsProvider.GetStats(PropertySet result)
    {
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.ExplosionRadius, m_radius);
    }
}

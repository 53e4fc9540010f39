using System;
using UnityEngine;
using UnityEngine.Networking;

using static Layers;

/// <summary>
/// Contains various world hit handling methods for targeting by <see cref="WorldToolUser"/>, and hitting by <see cref="Weapon"/>.
/// </summary>
public static class HitHelper {
    public static void Apply(
        this ref HitData hit,
        NetworkIdentity observerSrc,
        ArrayReader<WeaponHitHandler> handlers = default
    ) => hit.Apply(observerSrc, false, handlers);

    /// <summary>
    /// Apply damage, target effects, debug, etc.
    /// </summary>
    public static void Apply(
        this ref HitData hit,
        NetworkIdentity observerSrc,
        bool playForOwner,
        ArrayReader<WeaponHitHandler> handlers = default
    ) {
        foreach (var handler in handlers.OrEmpty()) {
            if (handler.Handle(ref hit))
                return;
        }

        float origDamage = hit.Stats.Damage;
        hit.Stats.Damage = hit.Stats.CalculateDamage(hit.Distance);

        // Hit effects should play regardless
        if (hit.Stats.HitEffect != null) {
            hit.Stats.HitEffect.Play(
                observerSrc,
                hit,
                playForOwner
            );
        }

        // Generate noise for enemy AI
        if (hit.Source != null && TeamRelations.IsEnemyOf(
            hit.Source.GetSelfTarget().Team,
            TeamId.Player))
        {
            EnemyAlerts.AddAlert(
                hit.Position,
                hit.Stats.Noise,
                hit.Source.GetSelfTarget()
            );
        }

        if (hit.Stats.Damage != 0.0f) {
            float dmg = hit.Stats.Damage;
            if (hit.Collider.TryGetComponentSafe<HitModifier>(out var mod)) {
                mod.OnHit(ref hit);
            }

            float finalDmg = hit.Stats.Damage;

            if (finalDmg != 0.0f && hit.Root != null) {
                bool isDead = true;
                float prevHp = 0;

                if (hit.Root.TryGetComponentSafe<Health>(out var hp)) {
                    prevHp = hp.CurrentHP;
                    isDead = hp.IsDead;
                }

                var player = hit.Source.GetGameObject();
                hit.Root.Raise(new DamageEvent(finalDmg,
                    hit.Stats.DamageType,
                    hit.Position,
                    hit.Normal,
                    player,
                    hit.Weapon));

                if (!isDead && prevHp != hp.CurrentHP) {
                    var evt = new DamageDealtEvent(
                        hp,
                        mod,
                        hit.Position,
                        finalDmg,
                        hp == null || hp.IsDead
                     );

                    if (hit.Source != null) {
                        hit.Source.gameObject.Raise(evt);
                    }

                    if (hit.Weapon != null && hit.Weapon.isActiveAndEnabled) {
                        hit.Weapon.gameObject.Raise(evt);
                    }
                }
            }

            if (DevSettings.Instance.DebugWeapons) {
                float eRange = hit.Stats.EffectiveRange;
                float mRange = hit.Stats.Range;

                float mMax = hit.Stats.Damage * hit.Stats.DamageAtRangeMult;

                Debug.Log(
                    $"Damage {dmg:0.#}@{hit.Distance:0.#}m, final damage {finalDmg}\r\n" +
                    $"Curve {origDamage:0.#}@{eRange:0.#}m, {mMax:0.#}@{mRange:0.#}m",
                    hit.Source
                );
            }
        }
    }

    /// <summary>
    /// Creates hit data for the weapon hitting its own user, at the user's position and facing.
    /// </summary>
    /// <param name="weapon">The weapon in use.</param>
    /// <param name="stats">The stats to load the impact with.</param>
    public static void SelfHit(Weapon weapon, in HitStats stats, out HitData hit) {
        Component player = weapon.User.gameObject.TryGetComponentSafe<Collider>();
        if (player == null)
            player = weapon.User.transform;

        hit = new(
            weapon.User,
            weapon,
            player,
            weapon.User.transform.position,
            weapon.User.transform.forward,
            weapon.User.transform.forward,
            0,
            in stats
        );
    }

    public static bool RaycastHit(
        Ray shootRay,
        float maxRange,
        Transform ignoreRoot,
        bool preciseHits,
        out float distance,
        out Contact result
    ) => RaycastHit(
        shootRay,
        0.0f,
        0.0f,
        maxRange,
        ignoreRoot,
        preciseHits,
        out distance,
        out result);

    public static bool RaycastHit(
        Ray shootRay,
        float minRange,
        float maxRange,
        Transform ignoreRoot,
        bool preciseHits,
        out Contact result
    ) => RaycastHit(
        shootRay,
        minRange,
        minRange,
        maxRange,
        ignoreRoot,
        preciseHits,
        out _,
        out result
    );

    /// <summary>
    /// Performs a raycast designed to be used later when reconstructing the hit data from the given distance
    /// </summary>
    /// <param name="shootRay">Origin ray to shoot from</param>
    /// <param name="distance">Server distance of hit</param>
    /// <param name="preciseHits">Enable direct collider checks</param>
    /// <param name="result">Hit result</param>
    /// <returns>Whether or not anything was hit</returns>
    public static bool RaycastHitReconstruction(
        Ray shootRay,
        float distance,
        bool preciseHits,
        out Contact result
    ) {
        shootRay.origin -= shootRay.direction * distance;

        return RaycastHit(
            shootRay,
            0.0f,
            distance,
            distance * 2.0f,
            null,
            preciseHits,
            out _,
            out result
        );
    }

    /// <inheritdoc cref="RaycastHit(Ray,float,float,float,Transform,bool,out float,out Contact)"/>
    public static bool RaycastHit(
        ToolUser user,
        Weapon weapon,
        in HitStats stats,
        Ray shootRay,
        float maxRange,
        int projectileIndex,
        Transform ignoreRoot,
        bool preciseHits,
        out HitData result
    ) => RaycastHit(
        user,
        weapon,
        in stats,
        shootRay,
        0.0f,
        0.0f,
        maxRange,
        projectileIndex,
        ignoreRoot,
        preciseHits,
        out result
    );

    /// <inheritdoc cref="RaycastHit(Ray,float,float,float,Transform,bool,out float,out Contact)"/>
    public static bool RaycastHit(
        ToolUser user,
        Weapon weapon,
        in HitStats stats,
        Ray shootRay,
        float minRange,
        float refRange,
        float maxRange,
        int projectileIndex,
        Transform ignoreRoot,
        bool preciseHits,
        out HitData result
    ) {
        if (RaycastHit(
            shootRay,
            minRange,
            refRange,
            maxRange,
            ignoreRoot,
            preciseHits,
            out float distance,
            out var contact))
        {
            result = new(
                user,
                weapon,
                in stats,
                contact,
                shootRay.direction,
                distance,
                projectileIndex
            );
            return true;
        }

        result = default;
        return false;
    }

    public static bool CalculatePreciseHit(
        PreciseColliderBase precise,
        Ray shootRay,
        float maxDistance,
        ref RaycastHit closestHit,
        ref float closestDist
    ) => CalculatePreciseHit(
        precise,
        shootRay,
        0.0f,
        0.0f,
        maxDistance,
        ref closestHit,
        ref closestDist);

    /// <summary>
    /// Casts the given ray up to <paramref name="maxRange"/> and picks the hit whose distance is closest to <paramref name="refRange"/>.
    /// Colliders under the ignored root are skipped.
    /// </summary>
    /// <param name="shootRay">Starting origin and direction to shoot from.</param>
    /// <param name="minRange">Minimum range. Closer hits are ignored.</param>
    /// <param name="refRange">Reference distance used to choose between hits.</param>
    /// <param name="maxRange">Maximum length of the ray.</param>
    /// <param name="ignoreRoot">Root whose colliders are ignored, such as the player firing the weapon.</param>
    /// <param name="preciseHits">Whether or not to raycast against the colliders of <see cref="PreciseColliderBase"/> components.</param>
    /// <param name="distance">Distance of the chosen hit.</param>
    /// <param name="result">Raycast hit, if found.</param>
    /// <returns>True if anything was hit.</returns>
    private static bool RaycastHit(
        Ray shootRay,
        float minRange,
        float refRange,
        float maxRange,
        Transform ignoreRoot,
        bool preciseHits,
        out float distance,
        out Contact result
    ) {
        int count = Physics.RaycastNonAlloc(
            shootRay.origin,
            shootRay.direction,
            m_hits,
            maxRange,
            MaskPhysicalObject,
            QueryTriggerInteraction.Ignore
        );

        float closestDist = float.MaxValue;
        var closestHit = new RaycastHit();

        for (int i = 0; i < count; ++i) {
            ProcessRaycastHit(
                ignoreRoot,
                preciseHits,
                shootRay,
                minRange,
                refRange,
                maxRange,
                m_hits[i],
                ref closestDist,
                ref closestHit
            );
        }

        if (closestDist < float.MaxValue) {
            Array.Clear(m_hits, 0, count);

            result = new(closestHit);
            distance = closestHit.distance;
            return true;
        } else {
            Array.Clear(m_hits, 0, count);

            result = default;
            distance = 0.0f;
            return false;
        }
    }

    /// <inheritdoc cref="RaycastHit(Ray,float,float,float,Transform,bool,out float,out Contact)"/>
    private static void ProcessRaycastHit(
        Transform ignoreRoot,
        bool preciseHits,
        Ray shootRay,
        float minRange,
        float refRange,
        float maxRange,
        in RaycastHit raycastHit,
        ref float closestDist,
        ref RaycastHit closestHit
    ) {
        if (ignoreRoot != null && raycastHit.collider.transform.IsChildOf(ignoreRoot)) {
            return;
        }

        if (preciseHits
            && raycastHit.transform.TryGetComponentSafe<PreciseColliderBase>(out var precise)
            && precise.PreciseColliders.Count > 0
        ) {
            CalculatePreciseHit(
                precise,
                shootRay,
                minRange,
                refRange,
                maxRange,
                ref closestHit,
                ref closestDist
            );
        } else {
            var deltaDist = Mathf.Abs(raycastHit.distance - refRange);
            if (raycastHit.distance >= minRange && deltaDist < closestDist) {
                closestDist = deltaDist;
                closestHit = raycastHit;
            }
        }
    }

    /// <inheritdoc cref="RaycastHit(Ray,float,float,float,Transform,bool,out float,out Contact)"/>
    private static bool CalculatePreciseHit(
        PreciseColliderBase precise,
        Ray shootRay,
        float minRange,
        float refRange,
        float maxRange,
        ref RaycastHit closestHit,
        ref float closestDist
    ) {
        bool isValid = false;
        shootRay.origin += minRange * shootRay.direction;

        foreach (var collider in precise.PreciseColliders) {
            if (collider.RaycastOurs(shootRay, out var preciseHit)) {
                var deltaDist = Mathf.Abs(preciseHit.distance + minRange - refRange);
                if (deltaDist <= maxRange && deltaDist < closestDist) {
                    closestDist = deltaDist;
                    closestHit = preciseHit;

                    isValid = true;
                }
            }
        }

        return isValid;
    }


    private static RaycastHit[] m_hits = new RaycastHit[32];
}

/*
 * Applies splash damage around a weapon hit. It collects physical colliders in a sphere at the hit
 * position, skips non-convex ones, and raises one DamageEvent per hit target.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaOfEffectHandler : WeaponHitHandler
{
    [SerializeField]
    float m_sphereCastRadius = 5f;

    [SerializeField]
    float m_areaDamage = 1f;

    [SerializeField]
    DamageType m_damageType;

    /// <summary>
    /// Buffers are static and shared by every instance, and at most 16 colliders are examined per
    /// hit.
    /// </summary>
    static Collider[] m_tmp = new Collider[16];
    static HashSet<Component> m_hitTargets = new HashSet<Component>();

    public override bool Handle(ref HitData hitData)
    {
        m_hitTargets.Clear();
        using var results = new ArrayResult<Collider>(m_tmp,
            Physics.OverlapSphereNonAlloc(hitData.Position, m_sphereCastRadius, m_tmp, Layers.MaskPhysicalObject,
                QueryTriggerInteraction.Ignore));

        foreach (var c in results)
        {
            if (c.IsConvex())
            {
                // Several colliders under one IHitTarget produce only one DamageEvent, because the
                // HashSet rejects duplicates.
                if (c.GetComponentInParent<IHitTarget>() is Component comp && m_hitTargets.Add(comp))
                {
                    comp.gameObject.Raise(new DamageEvent(m_areaDamage, m_damageType, hitData.Position,
                        hitData.Normal, hitData.Source.GetGameObject(), hitData.Weapon));
                }
            }
        }

        return false;
    }
}

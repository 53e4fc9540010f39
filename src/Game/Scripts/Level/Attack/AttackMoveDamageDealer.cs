/*
 * Applies an attack's damage to the hit targets it touches, at most once per target until the list
 * is cleared. A collider's nearest IHitTarget in its parents is the victim. The attacker's own
 * root is skipped, and so are non-enemies unless friendly fire is on. Each accepted victim gets a
 * DamageEvent raised on its object. ClearList, which also runs on disable, lets the next swing hit
 * the same targets again.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackMoveDamageDealer : MonoBehaviour
{
    [SerializeField, NotNull] private Team m_team;
    [SerializeField, Tooltip("Root object of the attacker. Used to ignore selfhits"), RefType(typeof(IHitTarget))]
    private Object m_hitTrigger;
    [SerializeField, Tooltip("How much damage should the attack deal")] private float m_damage = 10f;
    [SerializeField, Tooltip("Can damage teammates")] private bool m_friendlyFire;
    [SerializeField, Tooltip("What kind of damage does the attack deal")] private DamageType m_damageType = DamageType.Melee;

    /// <summary>
    /// Victims already damaged since the last ClearList, so several colliders of one target
    /// entering in the same swing deal damage only once.
    /// </summary>
    private List<Component> m_damaged = new List<Component>();

    private void OnDisable()
    {
        ClearList();
    }

    public void DealDamage(Collider other, float damageOverride = 0)
    {
        var victim = (Component)other.gameObject.GetComponentInParent<IHitTarget>();
        if (victim != null && victim != m_hitTrigger && !m_damaged.Contains(victim))
        {
            if (m_friendlyFire || IsEnemy(m_team, victim))
            {
                // The normal points from the hit collider toward this object.
                var hitNormal = (transform.position - other.transform.position).normalized;
                // A positive damageOverride replaces m_damage, and zero or a negative value keeps
                // the configured damage.
                victim.gameObject.Raise(new DamageEvent(damageOverride > 0 ? damageOverride : m_damage, m_damageType, other.transform.position, hitNormal, gameObject, null));
                m_damaged.Add(victim);
            }
        }
    }

    private static bool IsEnemy(Team team, Component hit)
    {
        // A target counts as an enemy when this dealer has no team, when the target has no Team in
        // its parents, or when TeamRelations says the two teams are enemies.
        return team == null || !hit.gameObject.TryGetComponentInParent(out Team targetTeam) || TeamRelations.IsEnemyOf(team, targetTeam);
    }

    public void ClearList()
    {
        m_damaged.Clear();
    }
}

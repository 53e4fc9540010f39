/*
 * Forwards each trigger entry on this object's collider to a damage dealer, passing an override
 * value where 0 keeps the dealer's own damage.
 */
using UnityEngine;

public class AttackMoveDamageTrigger : MonoBehaviour
{
    [SerializeField, NotNull] private AttackMoveDamageDealer m_attackMoveDamageDealer;
    [SerializeField, Tooltip("Override of the damage, leave on 0 to not override")] private float m_damageOverride;

    private void OnTriggerEnter(Collider other)
    {
        m_attackMoveDamageDealer.DealDamage(other, m_damageOverride);
    }
}

/*
 * On the server, raises a DamageEvent on hit targets entering the trigger, skipping the attacker's
 * own hit target, non-enemies when friendly fire is off, and targets still on cooldown. Each hit
 * with a positive cooldown records the target and its expiry time in m_damaged; DealDamage drops
 * expired entries from the front before checking, and OnDisable empties the queue.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DamageTriggerWithTimer : MonoBehaviour
{
    [SerializeField, Tooltip("How much damage should the attack deal")]
    private float m_damage = 10;
    [SerializeField, Tooltip("What kind of damage does the attack deal")]
    private DamageType m_damageType = DamageType.Melee;

    /// <summary>
    /// Objects in which layers should be damaged.
    /// </summary>
    [Tooltip("Objects in which layers should be damaged.")]
    public LayerMask LayerMask = Layers.MaskPhysicalObject;

    [SerializeField, NotNull]
    private Team m_team;
    [SerializeField, Tooltip("Can damage teammates. Ignoring friendw is more expensive")]
    private bool m_friendlyFire = true;
    [SerializeField, RefType(typeof(IHitTarget)), Tooltip("Root object of the attacker. Used to ignore selfhits")]
    private Object m_hitTrigger;
    [SerializeField, Tooltip("The time in which an object can't be hit again in seconds")]
    private float m_damageCooldown = 0;

    /// <summary>
    /// Entries are appended with Time.time plus the cooldown, so while the cooldown stays fixed
    /// they are in expiry order and pruning from the front is enough.
    /// </summary>
    private ArrayQueue<DamageInfo> m_damaged = new ArrayQueue<DamageInfo>(8);

    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active) return;

        if (other.isTrigger) return;

        // Check if object's layer is in LayerMask
        if (!LayerMask.Contains(other.gameObject.layer)) return;

        DealDamage(other);
    }

    private void OnDisable()
    {
        ClearQueue();
    }

    /// <summary>
    /// Public, so callers can apply damage without the server and layer checks of OnTriggerEnter.
    /// </summary>
    public void DealDamage(Collider other)
    {
        // An entry stays while its expiry is not before now: with a 2 second cooldown, a hit at t
        // = 5 blocks that target until Time.time passes 7.
        while (m_damaged.Count > 0 && m_damaged.Front.Time < Time.time)
        {
            m_damaged.Dequeue();
        }

        var hit = other.gameObject.GetComponentInParent<IHitTarget>() as Component;
        if (hit != null && hit != m_hitTrigger)
        {
            // With friendly fire on, the team check is skipped.
            if (m_friendlyFire || IsEnemy(m_team, hit))
            {
                if (CanBeDamaged(hit))
                {
                    var direction = (transform.position - other.transform.position).normalized;
                    hit.gameObject.Raise(new DamageEvent(m_damage, m_damageType, other.transform.position, direction, gameObject));

                    // A cooldown of 0 records nothing, so each entry deals damage again.
                    if (m_damageCooldown > 0)
                    {
                        m_damaged.Enqueue(new DamageInfo(hit, Time.time + m_damageCooldown));
                    }
                }
            }
        }
    }

    private bool CanBeDamaged(Component hit)
    {
        foreach (var damageInfo in m_damaged)
        {
            if (damageInfo.Target == hit)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Counts the target as an enemy when no team is set or the target has no Team above it.
    /// </summary>
    private static bool IsEnemy(Team team, Component hit)
    {
        // check if attacker and target have differed. If not, target is shot by the player (can do friendly fire)
        if (team != null && hit.gameObject.TryGetComponentInParent<Team>(out var hitTeam))
        {
            return TeamRelations.IsEnemyOf(team, (TeamId)hitTeam);
        }

        return true;
    }

    public void ClearQueue()
    {
        m_damaged.Clear();
    }

    private struct DamageInfo
    {
        public Component Target;
        public float Time;

        public DamageInfo(Component target, float time)
        {
            Target = target;
            Time = time;
        }
    }
}

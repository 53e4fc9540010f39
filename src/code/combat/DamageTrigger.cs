using UnityEngine;
using UnityEngine.Networking;

public class DamageTrigger : MonoBehaviour
{
    /// <summary>
    /// Amount of damage on enter
    /// </summary>
    [Tooltip("Amount of damage on enter")]
    public float Damage = 1e6f;

    /// <summary>
    /// Type of damage
    /// </summary>
    [Tooltip("Type of damage")]
    public DamageType DamageType = DamageType.Explosive;

    /// <summary>
    /// Damage is calculated via firendly fire (if not null)
    /// </summary>
    [Tooltip("Team to check hit against, only friends are not damaged.")]
    public Team Team;

    /// <summary>
    /// Objects in which layers should be damaged.
    /// </summary>
    [Tooltip("Objects in which layers should be damaged.")]
    public LayerMask LayerMask = Layers.MaskPhysicalObject;

    /// <summary>
    /// Effect instantiated locally when object enters the trigger
    /// </summary>
    [Tooltip("Effect instantiated locally when object enters the trigger")]
    public PooledEffect PooledEnterEffect;

    /// <summary>
    /// Objects under this transform are not affected by damage.
    /// </summary>
    [Tooltip("Hits under this object are ignored")]
    public Transform IgnoreRoot;

    /// <summary>
    /// Normalized distance from damage trigger to target where to spawn Enter effect.
    /// Default value 1 spawns effect at target.
    /// </summary>
    [Tooltip("Normalized distance from damage trigger to target where to spawn Enter effect. Default value 1 spawns effect at target.")]
    [Range(0.0f, 1.0f)]
    public float EnterEffectSpawnDistance = 1.0f;

    // Called when a collider enters the trigger
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active) return;

        if (other.isTrigger) return;

        // Check if object's layer is in LayerMask
        if (!LayerMask.Contains(other.gameObject.layer)) return;

        var hit = other.gameObject.GetComponentInParent<IHitTarget>() as Component;
        if (hit != null)
        {
            // If is under ignore root (eg. is turret's model)
            if (IsIgnored(hit.transform))
            {
                return;
            }

            if (IsEnemy(Team, hit))
            {
                var direction = (transform.position - other.transform.position).normalized;
                hit.gameObject.Raise(new DamageEvent(Damage, DamageType, other.transform.position, direction, gameObject));

                PlayEffect(other.transform);
            }
        }
    }

    private bool IsEnemy(Team team, Component hit)
    {
        // check if attacker and target have differed. If not, target is shot by the player (can do friendly fire)
        if (team != null && hit.gameObject.TryGetComponentInParent<Team>(out var hitTeam))
        {
            return TeamRelations.IsEnemyOf(team, (TeamId)hitTeam);
        }

        return true;
    }

    private bool IsIgnored(Transform enterObject)
    {
        return IgnoreRoot != null && enterObject.IsChildOf(IgnoreRoot);
    }

    private void PlayEffect(Transform enterObject)
    {
        if (PooledEnterEffect != null)
        {
            var position = Vector3.Lerp(transform.position, enterObject.position, EnterEffectSpawnDistance);
            var rotation = Quaternion.Slerp(transform.rotation, enterObject.rotation, EnterEffectSpawnDistance);
            PooledEnterEffect.Instantiate(position, rotation);
        }
    }
}

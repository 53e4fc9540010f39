/*
 * Listens for damage events on the projectile's object. When the damage type is in the configured
 * mask, it tells the firing weapon user's hit effect by RPC and kills the projectile.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary> Destroys the projectile if it takes damage of specific types. </summary>
public class ProjectileTakedown : MonoBehaviour
{
    [NotNull, SerializeField] private Projectile m_projectile;
    [SerializeField, EnumMask(typeof(DamageType))]
    private uint m_damageTypes;
    [NotNull, SerializeField] private GameObjectEvents m_events;

    private EventSubscriber<DamageEvent> m_damage;

    private void Awake()
    {
        // m_events must be assigned before Awake; subscription then follows OnEnable and
        // OnDisable.
        m_damage.Init(m_events, OnDamage);
    }

    private void OnEnable()
    {
        m_damage.Subscribe();
    }

    private void OnDisable()
    {
        m_damage.Unsubscribe();
    }

    private void OnDamage(DamageEvent eventArgs)
    {
        if (new EnumMask<DamageType>(m_damageTypes).IsSet(eventArgs.DamageType))
        {
            // Weapon is null for projectiles restored by Projectile.Load, so those skip the
            // notification but still die.
            if (m_projectile.Weapon != null)
            {
                if (m_projectile.Weapon.User.TryGetComponentSafe(out HitEffectBase effect))
                {
                    effect.SendRpcToTargets(m_rpcTakenDown, default(ProjectileDestroyedEvent));
                }
            }
            m_projectile.SetDead();
        }
    }

    private static RpcCall<HitEffectBase, ProjectileDestroyedEvent> m_rpcTakenDown = new RpcCall<HitEffectBase, ProjectileDestroyedEvent>(((comp, data) => OnRpcTakenDown(comp, data)), false);

    private static void OnRpcTakenDown(HitEffectBase comp, ProjectileDestroyedEvent data)
    {
        // Raises the event on the receiving object so local listeners can react to the takedown.
        comp.gameObject.Raise(data);
    }
}

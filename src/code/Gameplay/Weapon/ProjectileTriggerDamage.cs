using UnityEngine;

/// <summary>
/// This is a hack for making projectiles explode on damage. It's safer than "OnTriggerEnter", because in that case only one instance of hit handler must be attached to same projectile.
/// </summary>
public class ProjectileTriggerDamage : MonoBehaviour, IHitTarget
{
    [NotNull, SerializeField] private Projectile m_projectile;
    [NotNull, SerializeField] private GameObjectEvents m_events;
    
    private EventSubscriber<DamageEvent>  m_onDamage;
    private Routine m_routine;
    private DamageEvent m_damageArgs;

    void Awake()
    {
        m_routine = new Routine(this, OnDamageDelayed, new WaitForSeconds(0.08f));
        m_onDamage.Init(m_events, args => OnDamage(args));
    }

    void OnEnable()
    {
        m_onDamage.Subscribe();
    }

    void OnDisable()
    {
        m_onDamage.Unsubscribe();
        m_routine.Stop();
    }

    private void OnDamage(in DamageEvent args)
    {
        if (!m_routine.HasStarted)
        {
            m_damageArgs = args;
            m_routine.Restart();
        }
    }

    void OnDamageDelayed()
    {
        m_projectile.OnHit(new Contact(m_damageArgs.HitPoint, m_damageArgs.HitNormal)); 
    }

}

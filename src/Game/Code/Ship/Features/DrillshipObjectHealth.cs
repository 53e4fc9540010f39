/*
 * This Health subclass is for objects inside a drillship. It reduces positive damage by hull armor
 * and re-raises damage and health-change events on the drillship. It also marks the runtime's
 * health dirty for exterior modules and raises a module-destroyed event on death. Awake finds the
 * drillship, runtime, upgrades and item, while Start fetches the drillship events later. OnEnable
 * and OnDisable register and unregister with the runtime.
 */
using UnityEngine.Networking;

/// <summary>
/// Superset of default Health with support for drillship stuff.
/// </summary>
public class DrillshipObjectHealth : Health, IStatsProvider
{
    /// <summary>
    /// Each event is checked with IsNull before raising, so a missing drillship or runtime just
    /// skips that event.
    /// </summary>
    private EventInstance<DamageEvent> m_damagedEvent;
    private EventInstance<HealthChangedEvent> m_healthChangedEvent;
    private EventInstance<ModuleDestroyedEvent> m_moduleDestroyedEvent;

    private Drillship m_drillship;
    private TrainRuntime m_runtime;
    private TrainUpgrades m_upgrades;
    private ItemObject m_itemObject;

    private bool m_hasArmor;

    public Drillship Drillship => m_drillship;
    public TrainUpgrades Upgrades => m_upgrades;

    public bool HasArmor
    {
        get => m_hasArmor;
        protected set => m_hasArmor = value;
    }

    /// <summary>
    /// This is a damage fraction. For example, an ArmorBonus of 0.2 makes damage scale by 0.8 in
    /// OnDamage.
    /// </summary>
    public virtual float EffectiveArmor => m_hasArmor ? m_upgrades.Hull.ArmorBonus : 0f;

    // initialization
    protected override void Awake()
    {
        base.Awake();

        m_drillship = GetComponentInParent<Drillship>();
        m_runtime = m_drillship.TryGetComponentSafe<TrainRuntime>();
        m_upgrades = m_drillship.TryGetComponentSafe<TrainUpgrades>();
        gameObject.TryGetComponent(out m_itemObject);
        
        // Armor applies only to exterior GridModules, and only when upgrades exist. The same flag
        // decides whether health changes mark the runtime dirty.
        m_hasArmor = m_upgrades != null && m_itemObject != null && m_itemObject is GridModule module && !module.IsInteriorModule;

        if (m_runtime != null)
        {
            m_moduleDestroyedEvent = m_runtime.gameObject.GetEvent<ModuleDestroyedEvent>();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_runtime != null)
        {
            m_runtime.RegisterObject(this, m_itemObject);
        }
    }

    protected override void OnDisable()
    {
        if (m_runtime != null)
        {
            m_runtime.UnregisterObject(this, m_itemObject);
        }
        // Unregistering happens before the base disable, the reverse of OnEnable's order.
        base.OnDisable();
    }

    protected void Start()
    {
        // Drillship events cant be initialized on Awake, since drillship would not be initialized yet
        if (m_drillship != null)
        {
            m_healthChangedEvent = m_drillship.gameObject.GetEvent<HealthChangedEvent>();
            m_damagedEvent = m_drillship.gameObject.GetEvent<DamageEvent>();
        }
    }

    // drillship-specific event handling

    protected override void OnDamage(DamageEvent obj)
    {
        // On an indestructible drillship, the whole handler is skipped, including base damage.
        // With no drillship, damage is handled normally.
        if (m_drillship == null || !m_drillship.Indestructible)
        {
            // Zero or negative damage passes through without armor scaling.
            if (obj.Damage > 0f)
            {
                obj.Damage *= 1f - EffectiveArmor;
            }

            // Raise drillship damaged event
            if (NetworkServer.active && !m_damagedEvent.IsNull)
            {
                m_damagedEvent.Raise(ref obj);
            }
            base.OnDamage(obj);
        }
    }

    protected override void OnHealthChanged(float oldHealthLevel)
    {
        base.OnHealthChanged(oldHealthLevel);

        if (!m_healthChangedEvent.IsNull)
        {
            HealthChangedEvent healthChanged = new HealthChangedEvent(this, oldHealthLevel, Level, MaxHP);
            m_healthChangedEvent.Raise(ref healthChanged);
        }

        // runtime keeps status of module health, we must notify it that health changed, if it is an actual module
        if (m_hasArmor)
        {
            m_runtime.SetHealthDirty();
        }
    }

    protected override void OnDeath(DeathEvent obj)
    {
        base.OnDeath(obj);

        // This fires only for GridModule items, and only when a runtime was found in Awake.
        if (!m_moduleDestroyedEvent.IsNull && m_itemObject is GridModule module)
        {
            ModuleDestroyedEvent destroyed = new ModuleDestroyedEvent { Killer = obj.Killer, Module = module };
            m_moduleDestroyedEvent.Raise(ref destroyed);
        }
    }

    /// <summary>
    /// Armor stacks multiplicatively on the remaining damage. For example, 0.5 and 0.5 give 1 -
    /// 0.5*0.5 = 0.75, so for inputs in [0,1] the result stays in [0,1].
    /// </summary>
    public static float CombineArmor(float armor1, float armor2) => 1f - (1f - armor1) * (1f - armor2);

    protected virtual void GetStats(PropertySet result)
    {
        // Subclasses can override this to add stats. The base method reports only MaxHP as max
        // health.
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.MaxHealth, MaxHP);
    }

    void IStatsProvider.GetStats(PropertySet result) => GetStats(result);
}

/*
 * Keeps an object's health as a fraction of its max HP and updates it when damage, death and
 * respawn events arrive on its GameObjectEvents. Damage passes through each HealthFilter in order
 * and then into SetHealthLevel. SetHealthLevel acts only on the server and either raises death,
 * together with the static KillEvent, or writes the new level. WriteHealthLevel stores the value
 * and raises HealthChangedEvent, which the effect components listen to. Awake must resolve the
 * events before OnEnable subscribes the handlers.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

[DisallowMultipleComponent]
[SelectionBase]
public class Health : MonoBehaviour, IHitTarget, IPersistentBehaviour<DataHealth>
{
    public static readonly string FiltersPropertyName = "m_filters";

    /// <summary>
    /// Shared by every Health instance, so its listeners hear kills from all objects; it is invoked
    /// in SetHealthLevel right after the DeathEvent.
    /// </summary>
    private static readonly InvocationList<KillEvent> m_killEvent = new InvocationList<KillEvent>();

    [SerializeField, NotNull]
    private HealthFilter[] m_filters = EmptyArray<HealthFilter>.Value;
    [SerializeField]
    private int m_maxHp = 10;
    [SerializeField, Range(0, 1)]
    private float m_healthLevel = 1;
    [SerializeField, NotNull]
    private GameObjectEvents m_events;
    [SerializeField]
    private Target m_target;
    private EventInstance<DeathEvent> m_deathEvent;
    private EventInstance<HealthChangedEvent> m_healthChangedEvent;

    private EventSubscriber<DamageEvent> m_onDamage;
    private EventSubscriber<DeathEvent> m_onDeath;
    private EventSubscriber<RespawnEvent> m_onRespawn;

    public static InvocationList<KillEvent> KillEvent => m_killEvent;

    public int MaxHP
    {
        get
        {
            return m_maxHp;
        }
        set
        {
            m_maxHp = value;
        }
    }

    [Display]
    public int RoundedHP => Mathf.RoundToInt(m_maxHp * m_healthLevel);

    public float CurrentHP
    {
        get { return m_maxHp * m_healthLevel; }
        // Converts HP to a level, e.g. 5 with MaxHP 10 gives 0.5, and goes through SetHealthLevel,
        // so it only has an effect on the server and can trigger death.
        set { SetHealthLevel(value / m_maxHp, null, DamageType.Unknown);}
    }

    public float Level
    {
        get { return m_healthLevel; }
        set { SetHealthLevel(value, null, DamageType.Unknown); }
    }

    public bool IsDamaged => m_healthLevel < 1;

    public bool IsDead => m_healthLevel <= 0;

    public HealthFilter[] Filters
    {
        get { return m_filters; }
        set { m_filters = value; }
    }

    public GameObjectEvents Events => m_events;

    public Target Target => m_target;

    /// <summary>
    /// Passes only when m_target is the Target component on this GameObject, or when there is
    /// neither.
    /// </summary>
    [Validate("Target reference has to be set if Health and Target are under the same GameObject")]
    private bool ValidateTarget
    {
        get
        {
            gameObject.TryGetComponent(out Target targetComponent);
            return m_target == targetComponent;
        }
    }

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor; it prefills the
    /// references from the same GameObject.
    /// </summary>
    protected virtual void Reset()
    {
        TryGetComponent(out m_events);
        TryGetComponent(out m_target);
    }

    /// <summary>
    /// Handlers are bound here but subscribed only in OnEnable, so a disabled component ignores
    /// damage, death and respawn events.
    /// </summary>
    protected virtual void Awake()
    {
        m_deathEvent = m_events.GetEvent<DeathEvent>();
        m_healthChangedEvent = m_events.GetEvent<HealthChangedEvent>();

        m_onDamage.Init(m_events, OnDamage);
        m_onDeath.Init(m_events, OnDeath);
        m_onRespawn.Init(m_events, OnRespawn);
    }

    protected virtual void OnEnable()
    {
        m_onDamage.Subscribe(0);
        m_onDeath.Subscribe(0);
        m_onRespawn.Subscribe(0);
    }

    protected virtual void OnDisable()
    {
        m_onDamage.Unsubscribe();
        m_onDeath.Unsubscribe();
        m_onRespawn.Unsubscribe();
    }

    public void SetHealthLevel(float newHealthLevel, GameObject source, DamageType type)
    {
        // A call on a client logs a warning and changes nothing.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("SetHealthLevel should be called only on server");
            return;
        }

        // Input is clamped to 0..1, and values near zero snap to exactly 0 so the death check
        // below sees a real zero.
        newHealthLevel = Mathf.Clamp01(newHealthLevel);

        if (MathUtil.NearEqual(newHealthLevel, 0))
            newHealthLevel = 0;

        // Death is triggered only on the move from alive to 0. The level itself is then written to
        // 0 by OnDeath when it receives the raised DeathEvent, not here. An object that is already
        // dead falls through to WriteHealthLevel.
        if (m_healthLevel > 0 && newHealthLevel == 0)
        {
            m_deathEvent.Raise(new DeathEvent(source, type));
            m_killEvent.Invoke(new KillEvent(source, this));
        }
        else
        {
            WriteHealthLevel(newHealthLevel, source, type);
        }
    }

    /// <summary>
    /// Writes without the server check or any death handling; an unchanged value produces no log
    /// and no HealthChangedEvent.
    /// </summary>
    public void WriteHealthLevel(float newHealthLevel, GameObject debugSource = null, DamageType debugDamageType = DamageType.Unknown)
    {
        if (m_healthLevel != newHealthLevel)
        {
            LogDamage(m_healthLevel, newHealthLevel, debugSource, debugDamageType);
            float originalHealthLevel = m_healthLevel;
            m_healthLevel = newHealthLevel;
            OnHealthChanged(originalHealthLevel);
        }
    }

    protected virtual void OnHealthChanged(float oldHealthLevel)
    {
        m_healthChangedEvent.TryRaise(new HealthChangedEvent(this, originalHealthLevel: oldHealthLevel, newHealthLevel: m_healthLevel, maxHp: m_maxHp));
    }

    protected virtual void OnDamage(DamageEvent obj)
    {
        if (NetworkServer.active && m_healthLevel > 0)
        {
            // Each filter may change the damage through the ref parameter before it is applied; a
            // filter that sets it to 0 cancels the hit.
            foreach (HealthFilter filter in m_filters)
                filter.OnDamage(ref obj);

            // Damage is in HP and becomes a level drop, e.g. 3 damage with MaxHP 10 at level 1
            // gives 0.7. The tool's object, when there is one, is reported as the source instead
            // of the damage source.
            if (obj.Damage != 0)
                SetHealthLevel(m_healthLevel - obj.Damage / m_maxHp, obj.Tool != null ? obj.Tool.gameObject : obj.Source, obj.DamageType);
        }
    }

    protected virtual void OnDeath(DeathEvent obj)
    {
        // Writing 0 here makes a death reach level 0 whether it came from SetHealthLevel or from a
        // DeathEvent raised elsewhere.
        if (m_healthLevel > 0 && NetworkServer.active)
            WriteHealthLevel(0, obj.Killer, obj.DamageType);
    }

    protected virtual void OnRespawn(RespawnEvent obj)
    {
        // Respawn restores full health without the server check.
        WriteHealthLevel(1);
    }

    private void LogDamage(float oldHealthLevel, float newHealthLevel, GameObject source, DamageType type)
    {
        if (DevSettings.Instance.DebugHealth)
        {
            float healthLevelChange = newHealthLevel - oldHealthLevel;
            float hpChange = healthLevelChange * MaxHP;
            // Not rounded here; the 0 format in the message rounds it for display.
            float roundedHP = newHealthLevel * MaxHP;
            string hpChangePolarity = hpChange > 0 ? "+" : string.Empty;

            string sourceInfo = source == null && type == DamageType.Unknown
                ? string.Empty
                : $", source: {(source != null ? source.name : "none")}, damageType: {type}";

            Debug.Log(
                $"Health set to {roundedHP:0} HP ({hpChangePolarity}{hpChange:0.0} HP), {newHealthLevel*100:0}% ({hpChangePolarity}{healthLevelChange*100:0.0}%), for {gameObject.name}{sourceInfo}", gameObject);
        }
    }

    [ContextMenu("Deal 50 damage")]
    void DealDamage()
    {
        gameObject.Raise(new DamageEvent(50, DamageType.Unknown, transform.position, Vector3.down, gameObject, null));
    }

    void IPersistentBehaviourBase<DataHealth>.Save(DataHealth data)
    {
        data.HealthLevel = m_healthLevel;
    }

    void IPersistentBehaviour<DataHealth>.Load(DataHealth data)
    {
        // Uses WriteHealthLevel, so loading restores the level without raising death or kill
        // events.
        WriteHealthLevel(data.HealthLevel);
    }
}

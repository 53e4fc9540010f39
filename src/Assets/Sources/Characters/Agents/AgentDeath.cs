/*
 * Tracks whether an agent is dead and reacts to DeathEvent and RespawnEvent raised through the
 * object's GameObjectEvents. On death it toggles the configured objects, may invoke DeathEvent
 * and, on the server, may schedule destruction; respawn reverses the toggles. Awake binds both
 * subscribers, and OnEnable and OnDisable then subscribe and unsubscribe them. The dead flag is
 * sent over the network and replayed silently on clients. Persistence saves only dead agents,
 * storing the time since death, and loading replays the death backdated by that time.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class AgentDeath : NetworkBehaviour, IPersistentBehaviourLateLoad<DataAgentDeath>, IPersistentSaveCondition, IPersistentBehaviourPostLoad
{
    [Tooltip("GameObjects or components which get enabled on death.")]
    [NotNull]
    public Object[] EnabledObjects = EmptyArray<Object>.Value;

    [Tooltip("GameObjects or components which get disabled on death.")]
    [NotNull]
    public Object[] DisabledObjects = EmptyArray<Object>.Value;

    [Tooltip("Time in seconds until agent despawns")]
    public float DespawnTime = -1;

    [DisplayPlay]
    public bool IsDead { get; private set; }

    [Tooltip("Event invoked when agent dies")]
    public UnityEvent DeathEvent;

    [DisplayPlay]
    public float DespawnIn => DespawnTime - (Time.time - m_deathTime);

    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events;

    private float m_deathTime;

    private EventSubscriber<DeathEvent> m_death;

    private EventSubscriber<RespawnEvent> m_respawn;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_events);
    }

    private void Awake()
    {
        m_death.Init(m_events, OnDeath);
        m_respawn.Init(m_events, OnRespawn);
    }

    private void OnEnable()
    {
        m_death.Subscribe();
        m_respawn.Subscribe();
    }

    private void OnDisable()
    {
        m_respawn.Unsubscribe();
        m_death.Unsubscribe();
    }

    [Button(FlagsEx.PlayMode)]
    private void Editor_Die()
    {
        // Raises a very large DamageEvent on the object, so death comes through the normal damage
        // handling and not by setting state directly.
        gameObject.Raise(new DamageEvent(1000000, DamageType.Unknown, transform.position, transform.forward, null, null));
    }

    private void OnDeath(DeathEvent obj)
    {
        // Repeated death events are ignored while already dead, and Shutdown damage kills without
        // playing effects.
        if (!IsDead)
            OnDeath(obj.DamageType != DamageType.Shutdown, Time.time);
    }

    protected virtual void OnDeath(bool playEffects, float deathTime)
    {
        IsDead = true;
        m_deathTime = deathTime;
        // deathTime may lie in the past when death is replayed, so the delay is measured from it:
        // a death 4 s ago with DespawnTime 10 waits 6 s.
        if (NetworkServer.active && DespawnTime >= 0)
        {
            var targetTime = m_deathTime + DespawnTime;
            StartCoroutine(DespawnCoroutine(targetTime - Time.time));
        }

        ((System.ReadOnlySpan<Object>)DisabledObjects).SetActive(false);
        ((System.ReadOnlySpan<Object>)EnabledObjects).SetActive(true);

        // Only real deaths invoke the UnityEvent; replays from network or save data pass false.
        if (playEffects)
            DeathEvent.Invoke();
    }

    private void OnRespawn(RespawnEvent eventArgs)
    {
        IsDead = false;

        ((System.ReadOnlySpan<Object>)DisabledObjects).SetActive(true);
        ((System.ReadOnlySpan<Object>)EnabledObjects).SetActive(false);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(IsDead);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        IsDead = reader.ReadBool();
        // The death is replayed without effects and backdated by one second.
        if (IsDead)
            OnDeath(playEffects: false, deathTime: Time.time - 1); // fake 'dying'
    }

    private IEnumerator DespawnCoroutine(float despawnDelay)
    {
        yield return new WaitForSeconds(despawnDelay);
        Destroy(gameObject);
    }

    /// <summary>
    /// Only dead agents are written to save data.
    /// </summary>
    bool IPersistentSaveCondition.ShouldSave() => IsDead;

    void IPersistentBehaviourBase<DataAgentDeath>.Save(DataAgentDeath data)
    {
        // Stores the elapsed time rather than Time.time itself, because Time.time counts from
        // application start and cannot be compared across sessions.
        data.DeadTime = Time.time - m_deathTime;
    }

    void IPersistentBehaviourLateLoad<DataAgentDeath>.LateLoad(DataAgentDeath data)
    {
        // Backdates the death by the saved duration so the despawn timer resumes: 4 s dead with
        // DespawnTime 10 leaves 6 s.
        OnDeath(false, Time.time - data.DeadTime);
    }

    /// <summary>
    /// If Health reports dead but no death data set IsDead, the death is replayed at the current
    /// time, so the full DespawnTime runs again.
    /// </summary>
    void IPersistentBehaviourPostLoad.PostLoad()
    {
        // Fallback for deprecated data
        if (!IsDead && gameObject.TryGetComponentSafe(out Health health) && health.IsDead)
            OnDeath(false, Time.time);
    }
}

/*
 * Switches two sets of scene objects between an alive look and a dead look to match a Health
 * component. It subscribes to that component's death event while enabled. On death it invokes a
 * UnityEvent, shows the dead set and, on the server, spawns a trash prefab with randomized
 * velocity. The state is reapplied on enable, at Start and after a persistent load, so the visuals
 * follow the current health.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class DestroyablePart : MonoBehaviour, IPersistentBehaviourPostLoad
{
    [NotNull]
    [SerializeField, ReorderableList(SingleLine = true, MaxIndent = 0, Title = "Alive"), Tooltip("Objects enabled only when alive")]
    private Object[] m_alive = EmptyArray<Object>.Value;
    [NotNull]
    [SerializeField, ReorderableList(SingleLine = true, MaxIndent = 0, Title = "Dead"), Tooltip("Objects enabled only when dead")]
    private Object[] m_dead = EmptyArray<Object>.Value;

    [NotNull]
    [SerializeField]
    private Health m_health;
    [SerializeField]
    [Tooltip("Event invoked in the moment of death")]
    private UnityEvent m_deathEvent;

    [NotNull]
    [SerializeField, Tooltip("Object spawned on death at the same position")]
    private GameObject m_trashPrefab;
    [NotNull]
    [SerializeField]
    private Transform m_spawnOrigin;
    [SerializeField, Tooltip("Trash linear velocity after spawn, in local space of the trash (m/s)")] 
    private Vector3 m_trashLinearVelocityMin = Vector3.zero;
    [SerializeField, Tooltip("Trash linear velocity after spawn, in local space of the trash (m/s)")] 
    private Vector3 m_trashLinearVelocityMax = Vector3.zero;
    [SerializeField, Tooltip("Trash angular velocity after spawn, in local space of the trash (deg/s)")]
    private Vector3 m_trashAngularVelocityMin = Vector3.zero;
    [SerializeField, Tooltip("Trash angular velocity after spawn, in local space of the trash (deg/s)")]
    private Vector3 m_trashAngularVelocityMax = Vector3.zero;

    private EventSubscriber<DeathEvent> m_death;

    public ArrayReader<UnityEngine.Object> AliveObjects => m_alive;
    public ArrayReader<UnityEngine.Object> DeadObjects => m_dead;

    /// <summary>
    /// Each entry in both arrays must cast to a GameObject, Behaviour, Renderer or Collider, the
    /// kinds that SetState can toggle.
    /// </summary>
    [Validate("Objects can be only: GameObject, Behaviour, Renderer or Collider")]
    protected bool HasValidType => m_alive.Union(m_dead).All(s => s.TryCast(out GameObject _)
                                                                  || s.TryCast(out Behaviour _) 
                                                                  || s.TryCast(out Renderer _)
                                                                  || s.TryCast(out Collider _));

    public Health Health => m_health;

    private void Reset()
    {
        // Runs when the component is added or reset in the editor, filling the health reference
        // from the same GameObject.
        TryGetComponent(out m_health);
    }

    private void Awake()
    {
        // Awake runs before OnEnable, so the subscriber is bound here before the first Subscribe
        // call.
        m_death.Init(m_health.Events, OnDeath);
    }

    private void OnEnable()
    {
        m_death.Subscribe();
        // Health may have changed while this component was disabled and its death event was not
        // heard, so the state is refreshed on enable.
        SetState(!m_health.IsDead);
    }

    private void OnDisable()
    {
        m_death.Unsubscribe();
    }

    private void Start()
    {
        SetState(!m_health.IsDead);
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        PlayDeathEvent();
        SetState(false);
        SpawnTrash();
    }

    public void PlayDeathEvent()
    {
        m_deathEvent.Invoke();
    }

    public void SpawnTrash()
    {
        if (NetworkServer.active)
        {
            // Trash is created and network-spawned only on the server. Clients receive it through
            // NetworkServer.Spawn.
            var trash = Instantiate(m_trashPrefab, m_spawnOrigin.position, m_spawnOrigin.rotation);
            trash.SetActive(true);

            if (trash.TryGetComponent<Rigidbody>(out var trashRb))
            {
                // Each axis is picked independently between min and max. For example, a y range of
                // 2 to 6 with a random value of 0.5 gives 4 m/s.
                var velocity = m_trashLinearVelocityMin + Vector3.Scale(m_trashLinearVelocityMax - m_trashLinearVelocityMin,
                    new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));
                var torque = m_trashAngularVelocityMin + Vector3.Scale(m_trashAngularVelocityMax - m_trashAngularVelocityMin,
                    new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));

                // VelocityChange ignores mass, and the relative variants apply the values in the
                // trash's local axes.
                trashRb.AddRelativeForce(velocity, ForceMode.VelocityChange);
                // The ranges are given in degrees per second, but angular velocity is in radians,
                // so 180 deg/s becomes about 3.14 rad/s.
                trashRb.AddRelativeTorque(torque * Mathf.Deg2Rad, ForceMode.VelocityChange);
            }

            NetworkServer.Spawn(trash);
        }
    }

    public void SetState(bool alive)
    {
        ((System.ReadOnlySpan<Object>)m_alive).SetActive(alive);
        ((System.ReadOnlySpan<Object>)m_dead).SetActive(!alive);
    }
    public void Kill()
    {
        if (NetworkServer.active)
        {
            // Only the server changes the health level. The default argument and the Unknown
            // damage type mean no attacker or damage source is supplied.
            m_health.SetHealthLevel(0.0f, default, DamageType.Unknown);
        }    
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        // Loaded data can set health directly without raising a death event, so the objects are
        // synced here.
        SetState(!m_health.IsDead);
    }
}

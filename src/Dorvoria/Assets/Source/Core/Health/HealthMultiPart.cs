/*
 * Links one Health to a HealthMultiSync owner. On the server it reports health changes to the
 * owner as a dirty bit for its part index and forwards deaths as an RPC. OnRpcDeath replays such a
 * death on the receiving side. SetOwner must be called before any event arrives, because the
 * handlers use m_owner.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HealthMultiPart : MonoBehaviour
{
    [SerializeField, NotNull]
    private Health m_health;
    private HealthMultiSync m_owner;
    private int m_index;
    private EventInstance<DeathEvent> m_deathEvent;
    private EventSubscriber<HealthChangedEvent> m_onHealthChanged;
    private EventSubscriber<DeathEvent> m_onDeath;

    public Health Health => m_health;
    public int PartIndex => m_index;

    private void Reset()
    {
        TryGetComponent(out m_health);
    }

    private void Awake()
    {
        m_deathEvent.Init(m_health.Events);
        m_onHealthChanged.Init(m_health.Events, OnHealthChanged);
        m_onDeath.Init(m_health.Events, OnDeath);
    }

    private void OnDestroy()
    {
        m_onHealthChanged.Unsubscribe();
        m_onDeath.Unsubscribe();
    }

    private void OnEnable()
    {
        // Only the server subscribes, so clients never report changes to the owner.
        if (NetworkServer.active)
        {
            m_onHealthChanged.Subscribe();
            m_onDeath.Subscribe();
        }
    }

    private void OnDisable()
    {
        if (NetworkServer.active)
        {
            m_onHealthChanged.Unsubscribe();
            m_onDeath.Unsubscribe();
        }
    }

    public void SetOwner(HealthMultiSync owner, int partIndex)
    {
        m_owner = owner;
        m_index = partIndex;
    }

    private void OnHealthChanged(HealthChangedEvent eventArgs)
    {
        // Each part maps to one bit, e.g. index 3 sets 8; C# uses only the low five bits of the
        // shift count, so only indices 0 to 31 give distinct bits.
        m_owner.SetDirtyBit(1u << m_index);
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        m_owner.SendRpcDeath(m_index, eventArgs);
    }

    public void OnRpcDeath(NetworkIdentity killer, DamageType damageType)
    {
        // Writes 0 before raising the event because Health.OnDeath writes only on the server;
        // without this, a client's level would stay unchanged.
        m_health.WriteHealthLevel(0, killer.GetGameObject(), damageType);
        m_deathEvent.Raise(new DeathEvent(killer.GetGameObject(), damageType));
    }
}

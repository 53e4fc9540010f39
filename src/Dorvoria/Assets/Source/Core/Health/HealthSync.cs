/*
 * Syncs one Health component's level and its death from the server to clients. On the server, each
 * health change marks the object dirty, and OnSerialize writes the level as a 16-bit normalized
 * value. A death is sent as an RPC, and receivers apply it by setting the level to zero and
 * raising a local DeathEvent. Awake binds the handlers before Start subscribes them.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HealthSync : NetworkBehaviour
{
    private static readonly RpcCall<HealthSync, NetworkIdentity, DamageType> m_rpcDeath = new RpcCall<HealthSync, NetworkIdentity, DamageType>((comp, data) => { comp.OnRpcDeath(data.Item1, data.Item2); });

    [SerializeField, NotNull]
    private Health m_health;
    private EventInstance<DeathEvent> m_deathEvent;
    private EventSubscriber<HealthChangedEvent> m_onHealthChanged;
    private EventSubscriber<DeathEvent> m_onDeath;

    protected override void Reset()
    {
        base.Reset();
        // This fills the reference from the same GameObject when the component is reset in the
        // editor.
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

    private void Start()
    {
        // Only the server listens. Clients get levels through OnDeserialize and deaths through the
        // RPC.
        if (NetworkServer.active)
        {
            m_onHealthChanged.Subscribe();
            m_onDeath.Subscribe(0);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The same single value is written for initial and delta states, and OnDeserialize reads
        // exactly one.
        writer.WriteUNorm16(m_health.Level);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_health.WriteHealthLevel(reader.ReadUNorm16());
    }

    private void OnHealthChanged(HealthChangedEvent eventArgs)
    {
        // All bits are set because there is only one synced value.
        SetDirtyBit(0xFFFFFFFF);
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        m_rpcDeath.CallRpc(this, eventArgs.Killer.TryGetComponentSafe<NetworkIdentity>(), eventArgs.DamageType);
    }

    private void OnRpcDeath(NetworkIdentity killer, DamageType damageType)
    {
        // The level is forced to zero with the killer and damage type before the death event is
        // raised.
        m_health.WriteHealthLevel( 0, killer.GetGameObject(), damageType);
        m_deathEvent.Raise(new DeathEvent(killer.GetGameObject(), damageType));
    }
}

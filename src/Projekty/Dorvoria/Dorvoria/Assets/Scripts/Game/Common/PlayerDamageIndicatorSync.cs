/*
 * On the server, each DamageEvent raised on this object becomes a DamageIndicatorEvent, which is
 * sent by RPC only to the owning client. That client's handler raises it on the local event hub.
 * Awake must bind both events to m_events before OnEnable subscribes.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerDamageIndicatorSync : NetworkBehaviour
{
    /// <summary>
    /// The lambda runs where the RPC is received and raises the indicator event on the target
    /// component.
    /// </summary>
    static RpcProxySite<PlayerDamageIndicatorSync, DamageIndicatorEvent> m_rpc = new RpcProxySite<PlayerDamageIndicatorSync, DamageIndicatorEvent>(static (comp, data) => comp.m_damageIndicatorEvent.Raise(ref data), 1);

    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events = null;

    private EventInstance<DamageIndicatorEvent> m_damageIndicatorEvent;

    private EventSubscriber<DamageEvent> m_onDamage;

    /// <inheritdoc />
    protected override void Reset()
    {
        base.Reset();

        TryGetComponent(out m_events);
    }

    private void Awake()
    {
        m_damageIndicatorEvent.Init(m_events);
        m_onDamage.Init(m_events, OnDamage);
    }

    private void OnEnable()
    {
        m_onDamage.Subscribe();
    }

    private void OnDisable()
    {
        m_onDamage.Unsubscribe();
    }

    private void OnDamage(DamageEvent obj)
    {
        // Objects without an owning client connection, or code not running as server, send
        // nothing.
        if (NetworkServer.active && netIdentity.connectionToClient != null)
        {
            var data = new DamageIndicatorEvent();
            data.Damage = obj.Damage;
            // This is an unnormalized world vector from this object to the damage source, or zero
            // when there is no source.
            data.WorldDir = obj.Source != null ? obj.Source.transform.position - transform.position : Vector3.zero;
            m_rpc.CallRpc(netIdentity.connectionToClient, this, data);
        }
    }
}

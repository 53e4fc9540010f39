/*
 * Turns damage this object deals into hit and kill feedback for the connections a subclass picks
 * through GetTargets. Awake binds the damage subscriber and the two event raisers to m_events, and
 * OnEnable/OnDisable then subscribe and unsubscribe. Kill events are built only on an active
 * server, while hit events are built for any blow that isn't a killing blow. Each event goes out
 * as an RPC to every ready target, and on arrival OnRpcHit or OnRpcKill raises it locally as
 * TargetHitEvent or TargetKillEvent.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Handles gathering hit information from damage events and sends that on to appropriate targets.
/// </summary>
public abstract class HitEffectBase : NetworkBehaviour
{
    /// <summary>
    /// The shared event hub used by the damage subscriber and both raisers; Reset fills it from a
    /// component on the same object.
    /// </summary>
    [NotNull, SerializeField]
    private GameObjectEvents m_events;

    /// <summary>
    /// When true, a kill RPC is sent even if the target has no UiKillEffect, with a null Effect.
    /// </summary>
    [SerializeField]
    private bool m_sendDefaultKills = false;
    /// <summary>
    /// Distance beyond which a hit gets the LongRange flag; IsLongRange compares squared distances
    /// against this value.
    /// </summary>
    [SerializeField]
    private float m_longRange = 50f;


    private EventSubscriber<DamageDealtEvent> m_damageDealt;
    private EventInstance<TargetHitEvent> m_targetHitEvent;
    private EventInstance<TargetKillEvent> m_targetKillEvent;

    /// <summary>
    /// A static scratch list shared by every instance; it is only used inside the Temporary() scope
    /// in SendRpcToTargets.
    /// </summary>
    private static List<NetworkConnection> m_tmpTargets = new List<NetworkConnection>(4);

    // Need to include HitEffectBase in the RpcCall. Easiest way to do this is wrap it in a method
    private static RpcCall<HitEffectBase, TargetKillEvent> m_rpcKill = new RpcCall<HitEffectBase, TargetKillEvent>(
        (HitEffectBase comp, TargetKillEvent data) => { comp.OnRpcKill(data); }, false, 1, 0
    );

    /// <summary>
    /// Like m_rpcKill, the static lambda routes the payload to OnRpcHit on the receiving component.
    /// </summary>
    private static RpcCall<HitEffectBase, TargetHitEvent> m_rpcHit = new RpcCall<HitEffectBase, TargetHitEvent>(
        (HitEffectBase comp, TargetHitEvent data) => { comp.OnRpcHit(data); }, false, 1, 0
    );


    /// <summary>
    /// Subclasses add the connections that should get feedback; null or not-ready entries are
    /// skipped when sending.
    /// </summary>
    protected abstract void GetTargets(List<NetworkConnection> targets);


    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_events);
    }

    private void Awake()
    {
        // Must run before OnEnable subscribes, since Subscribe uses the handler and hub bound
        // here.
        m_damageDealt.Init(m_events, OnDamageDealt);
        m_targetHitEvent.Init(m_events);
        m_targetKillEvent.Init(m_events);
    }

    private void OnEnable()
    {
        m_damageDealt.Subscribe();
    }

    private void OnDisable()
    {
        m_damageDealt.Unsubscribe();
    }

    private void OnDamageDealt(DamageDealtEvent data)
    {
        // Zero or negative damage produces neither hit nor kill feedback.
        if (data.Damage <= 0f)
        {
            return;
        }

        if (NetworkServer.active)
        {
            // Check for server to find target
            if (data.KillingBlow)
            {
                // Killing target
                UiKillDefinition hitDef = data.Target.TryGetComponent<UiKillEffect>(out var effect) ? effect.Definition : null;
                if (hitDef != null || m_sendDefaultKills)
                {
                    TargetKillEvent ev;
                    ev.Effect = hitDef;
                    // Distance runs from this object to the damage position; for example, (0,0,0)
                    // to (3,4,0) gives 5.
                    ev.Distance = (transform.position - data.Position).magnitude;
                    SendRpcToTargets(m_rpcKill, ev);
                }
            }
        }

        // Killing blows never send a hit event, so a target gets either kill or hit feedback for
        // one blow.
        if (!data.KillingBlow)
        {
            // Confirmed target hit visual feedback for all players

            // Get flags
            TargetHitEvent pevent = default;

            // Each test is independent and ORed in, so one hit can carry several flags at once.
            pevent.Flags |= IsFriendly(data.Target) ? TargetHitFlags.Friendly : TargetHitFlags.None;
            pevent.Flags |= IsCritical(data) ? TargetHitFlags.Critital : TargetHitFlags.None;
            pevent.Flags |= IsLongRange(data) ? TargetHitFlags.LongRange : TargetHitFlags.None;
            pevent.HitEffect = data.Target.TryGetComponent<UiHitEffect>(out var hitEffect) ? hitEffect.Definition : null;

            // Send rpc to all targets
            SendRpcToTargets(m_rpcHit, pevent);
        }
    }

    private void OnRpcHit(TargetHitEvent data)
    {
        m_targetHitEvent.Raise(ref data);
    }

    private void OnRpcKill(TargetKillEvent data)
    {
        m_targetKillEvent.Raise(ref data);
    }


    private bool IsLongRange(in DamageDealtEvent data)
    {
        // Squaring avoids a square root: with 50 the threshold is 2500, so a hit 60 units away
        // (3600) is long range.
        return Vector3.SqrMagnitude(transform.position - data.Position) > m_longRange * m_longRange;
    }

    private bool IsFriendly(Health target)
    {
        // Any PlayerHealth target counts as friendly.
        if (target.TryCast<PlayerHealth>(out _))
        {
            return true;
        }
        else if (target.TryCast<DrillshipObjectHealth>(out var ship))
        {
            // A drillship is friendly only if this object is in its crew; a missing Upgrades or
            // Crew means not friendly.
            return ship.Upgrades != null && ship.Upgrades.Crew != null &&
                ship.Upgrades.Crew.IsCrew(gameObject);
        }

        return false;
    }

    private bool IsCritical(in DamageDealtEvent data)
    {
        // Only a HitMultiplier strictly above 1.5 is critical, so exactly 1.5 is not.
        return data.Modifier.TryCast<HitMultiplier>(out var mult) && mult.Multiplier > 1.5f;
    }

    public void SendRpcToTargets<TEvent>(RpcCall<HitEffectBase, TEvent> evnt, TEvent data)
    {
        using (m_tmpTargets.Temporary())
        {
            GetTargets(m_tmpTargets);

            foreach (var target in m_tmpTargets)
            {
                // Null or not-ready connections are skipped, so no RPC goes to them.
                if (target != null && target.isReady)
                {
                    evnt.CallRpc(this, target, data);
                }
            }
        }
    }
}

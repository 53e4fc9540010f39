using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// Component for network synchronized drillship parts with additional
/// offline / fix status.
/// </summary>
public class DrillHealth : DrillshipObjectHealth, IPersistentBehaviour<DataDrillHealth>, IPersistentBehaviourBase<DataDrillHealth>, IPersistentBehaviour, IPersistent
{
    [SerializeField]
    private bool m_isFunctional = true;

    [SerializeField]
    [Range(0,1)]
    private float m_fixThreshold = 0.75f;

    private Train m_train;

    /// <summary>
    /// Minimum health percentage for this part to not be functional anymore.
    /// </summary>
    public float FixThreshold { get { return m_fixThreshold; } }

    /// <inheritdoc/>
    public override float EffectiveArmor
    {
        get
        {
            return Upgrades == null ? 0f : Upgrades.Drill.ArmorBonus;
        }
    }

    /// <summary>
    /// Health state of this part -> Can the drill function?
    /// </summary>
    public bool IsFunctional { get { return m_isFunctional; } }

    /// <inheritdoc/>
    public NetworkIdentity netIdentity => m_train.netIdentity;

    /// <inheritdoc/>
    protected override void Awake()
    {
        base.Awake();
        HasArmor = true;
        m_train = (Drillship as TrainWagons)?.Train;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Update client
        UpdateFunctional();
    }

    protected override void OnDamage(DamageEvent obj)
    {
        // Healing a dead drill part writes the health level directly, so that it only stays dysfunctional
        if (NetworkServer.active && obj.Damage < 0f && IsDead)
        {
            WriteHealthLevel(-obj.Damage / MaxHP, obj.Source, obj.DamageType);
        }
        else
        {
            base.OnDamage(obj);
        }
    }

    /// <inheritdoc/>
    protected override void OnHealthChanged(float oldHealthLevel)
    {
        // Update offline / fix status on any health change event
        UpdateFunctional();
        base.OnHealthChanged(oldHealthLevel);
    }

    /// <summary>
    /// Client (and server) callback to (re)set functional state of this part
    /// </summary>
    public void SetFunctionalClient(bool functional)
    {
        m_isFunctional = functional;

        // Callback to train to update other drill parts
        m_train.IsFunctional = functional;
    }

    private void UpdateFunctional()
    {
        // Set drill parts to non-functional, when the core or driver are damged beyond their threshold
        if (m_isFunctional && IsDead)
        {
            m_isFunctional = false;
        }
        else if (!m_isFunctional && Level >= m_fixThreshold)
        {
            m_isFunctional = true;
        }

        if (m_train != null)
        {
            m_train.IsFunctional = m_isFunctional;
        }
    }

    void IPersistentBehaviourBase<DataDrillHealth>.Save(DataDrillHealth data)
    {
        data.IsFunctional = IsFunctional;
        ((IPersistentBehaviourBase<DataHealth>)this).Save(data);
    }

    void IPersistentBehaviour<DataDrillHealth>.Load(DataDrillHealth data)
    {
        m_isFunctional = data.IsFunctional;
        ((IPersistentBehaviour<DataHealth>)this).Load(data);
        UpdateFunctional();
    }
}

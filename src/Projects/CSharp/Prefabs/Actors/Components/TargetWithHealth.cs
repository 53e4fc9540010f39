using System;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Target with <see cref="Health"/> component. Health events are used to add/remove itself
/// from the scene <see cref="TargetManager"/>.
/// </summary>
[DisallowMultipleComponent]
public class TargetWithHealth : Target, ITeamChangeNotify, IPersistentBehaviourPostLoad
{
    //Only turret should read this property
    public Health Health => m_health;

    #region Fields

    /// <summary>
    /// Served <see cref="Health"/> component.
    /// </summary>
    [NotNull]
    [SerializeField]
    private Health m_health;

    private EventSubscriber<DeathEvent> m_onDeath;
    private EventSubscriber<RespawnEvent> m_onRespawn;

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Subscribes to both <see cref="Health"/> events.
    /// </summary>
    protected new void Awake()
    {
#if UNITY_EDITOR
        Profiler.BeginSample("Health awake");
#endif
        base.Awake();
        m_onDeath.Init(m_health.Events, OnDeath);
        m_onRespawn.Init(m_health.Events, OnRespawn);
        m_onDeath.Subscribe();
        m_onRespawn.Subscribe();
#if UNITY_EDITOR
        Profiler.EndSample();
#endif
    }

    protected new void OnDestroy()
    {
        m_onDeath.Unsubscribe();
        m_onRespawn.Unsubscribe();
    }

    protected new void OnEnable()
    {
        if (!m_health.IsDead)
        {
            base.OnEnable();
        }
    }

    #endregion

    #region Event handlers

    private void OnDeath(DeathEvent eventArgs)
    {
        RemoveTarget();
    }

    private void OnRespawn(RespawnEvent eventArgs)
    {
        // AddTarget will be called during scene initialization.
        // For some reason health.Respawn() is called before the first Update on wake up and thus AddTarget is called prematurely.
        if (isActiveAndEnabled)
        {
            AddTarget();
        }
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        // if serialized data sets as dead, then immediately remove the target
        if (m_health.IsDead)
        {
            RemoveTarget();
        }
    }
    #endregion
}

/*
 * Links a crew definition to a MissionReference, which it exposes, and takes part in save, late
 * load and post-load. While enabled on a server, it listens for island state changes through
 * m_onIslandStateChanged.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class SelfSpawnedGroup : MonoBehaviour, IPersistentBehaviourLateLoad<DataSelfSpawnedGroup>, IPersistentBehaviourPostLoad
{
    [NotNull, SerializeField] private CrewDefinition m_groupsDefinition;
    [NotNull, SerializeField] private MissionReference m_missionReference;

    private bool m_wantHidden;
    private bool m_wantDestroyed;
    private Action<Island> m_onIslandStateChanged;

    public MissionReference MissionReference => m_missionReference;

    private void Awake()
    {
    }

    private void OnEnable()
    {
        // NetworkServer.active is false on pure clients, so only a server or host subscribes.
        if (NetworkServer.active)
        {
            Island.StateChanged += m_onIslandStateChanged;
        
        }
    }

    private void OnDisable()
    {
        Island.StateChanged -= m_onIslandStateChanged;
    }

    #region Save & Load

    void IPersistentBehaviourBase<DataSelfSpawnedGroup>.Save(DataSelfSpawnedGroup data)
    {
    }

    void IPersistentBehaviourLateLoad<DataSelfSpawnedGroup>.LateLoad(DataSelfSpawnedGroup data)
    {
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
    }
    #endregion Save & Load
}

using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Unity component used for cog missions. The mission is basically a hook for controlling logic for spawning cog entities.
/// 
/// Missions have to manually be started and ended using the functions <see cref="StartMission"/> and <see cref="EndMission"/>.
/// </summary>
[DisallowMultipleComponent]
public abstract partial class CogMission : TrackingBehaviour<CogMission>,
    IPersistentBehaviourLateLoad<CogMission.Data>,
    IPersistentBehaviourBase<CogMission.Data>, IPersistentSaveCondition
{
    protected bool m_isRunning;
    
    private static InvocationList<CogMission> m_missionChanged = new InvocationList<CogMission>(InvocationListType.Public, InvocationListCallOrder.Backward);
    
    /// <summary>
    /// Called when the current global mission changed.
    /// </summary>
    public static event EventHandler<CogMission> Changed
    {
        add => m_missionChanged.Add(value);
        remove => m_missionChanged.Remove(value);
    }

    /// <summary>
    /// Is the mission currently running
    /// </summary>
    public bool IsRunning => m_isRunning;

    protected override void OnDisable()
    {
        if(m_isRunning && gameObject.scene.isLoaded)
            PauseMission();
        
        base.OnDisable();
    }

    protected abstract bool StartMission();
    protected abstract void PauseMission();
    protected abstract bool ResumeMission();

    protected virtual bool ShouldSave()
    {
        return m_isRunning;
    }
    
    void IPersistentBehaviourLateLoad<Data>.LateLoad(Data data)
    {
        m_isRunning = data.IsRunning;
    }
    
    void IPersistentBehaviourBase<Data>.Save(Data data)
    {
        data.IsRunning = m_isRunning;
    }

    bool IPersistentSaveCondition.ShouldSave()
    {
        return ShouldSave();
    }

    public class Data : DataComponent
    {
        public bool IsRunning;
    }
}

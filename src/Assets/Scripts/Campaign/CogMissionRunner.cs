/*
 * Owns one mission runtime. Start creates the runtime from the definition and area unless a load
 * has already done so, and enabling or disabling the component starts or stops it. Saving stores
 * the runtime's own data; loading recreates the runtime and restores that data, and PostLoad
 * starts it only if the component is active.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable RS0030 // Do not used banned APIs

[DefaultExecutionOrder(1)]
public class CogMissionRunner : MonoBehaviour, IPersistentBehaviour<CogMissionRunner.Data>, IPersistentBehaviourPostLoad
{
    [NotNull, SerializeField] CogMissionDefinition m_definition = default;
    [NotNull, SerializeField] CogMissionArea m_area = default;

    CogMissionRuntime m_mission;

    [Display]
    public IDictionary<string, object> Mission => m_mission == null ? null : m_mission.DebugDisplay;

    private void OnEnable()
    {
        // Null on the first enable, because Unity calls OnEnable before Start, which is where the
        // runtime is created.
        if (m_mission != null)
            m_mission.Start();
    }

    private void OnDisable()
    {
        if (m_mission != null)
            m_mission.Stop();
    }

    private void Start()
    {
        // Skipped after a load, because Load has already created and restored the runtime.
        if (m_mission == null)
        {
            m_mission = m_definition.CreateRuntime(m_area);
            m_mission.Start();
        }
    }

    public class Data : DataComponent
    {
        public DataComponent RuntimeData;
    }
    void IPersistentBehaviourBase<Data>.Save(Data data)
    {
        data.RuntimeData = CogMissionRuntime.Save(m_mission);
    }
    void IPersistentBehaviour<Data>.Load(Data data)
    {
        m_mission = m_definition.CreateRuntime(m_area);
        CogMissionRuntime.Load(m_mission, data.RuntimeData);
    }
    void IPersistentBehaviourPostLoad.PostLoad()
    {
        if (isActiveAndEnabled)
            m_mission.Start();
    }

    [Button(ButtonFlags.EditorOnly | ButtonFlags.PlayMode, Tooltip = "Clears mission so new mission can start from beginning")]
    public void ClearMission()
    {
        // Stops the old runtime before dropping it, then starts a fresh one only while the
        // component is active.
        if (m_mission != null)
        {
            m_mission.Stop();
            m_mission = null;
        }
        m_mission = m_definition.CreateRuntime(m_area);
        if (isActiveAndEnabled)
            m_mission.Start();
    }
}

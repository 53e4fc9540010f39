/*
 * Runs a main pool and a secondary pool of child missions, each holding at most one running
 * mission, and decides when to try starting the next one. Awake binds the pools to the serialized
 * arrays. OnEnable finds missions already running and calls ScheduleMissions, which subclasses
 * override to call ScheduleMissionStart for a pool. That queues StartNewMission after
 * NextMissionDelay, and a mission that stops triggers OnMissionChanged and another round of
 * scheduling. Pool state is saved and late-loaded through the persistence interface.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class MissionDirector : MonoBehaviour, IPersistentBehaviourLateLoad<MissionDirector.Data>
{
    [NotNull]
    [SerializeField] private CogMission[] m_mainMissions = EmptyArray<CogMission>.Value;
    [NotNull]
    [SerializeField] private CogMission[] m_secondaryMissions = EmptyArray<CogMission>.Value;

    [SerializeField]
    [Tooltip("Minimum delay in seconds between missions, used to prevent performance issues")]
    private float m_missionInterval = 10.0f;
    [SerializeField]
    [Tooltip("Time before starting a new mission after one finishes")]
    private float m_recycleInterval = 30.0f;

    private const float retryInterval = 1.0f;

    private EventHandler<CogMission> m_onMissionChanged;
    /// <summary>
    /// Passed by reference to every queued OnUpdate callback and incremented in OnDisable, so
    /// callbacks queued before disabling carry an older version.
    /// </summary>
    private long m_onUpdateVersion;

    private float m_nextMissionStart;

    /// <summary>
    /// MissionPool is a struct, so these must stay fields: calls on them change the field in place,
    /// while a copy held in a local would lose the change.
    /// </summary>
    protected MissionPool m_mainPool;
    protected MissionPool m_secondaryPool;

    public ArrayReader<CogMission> MainMissions => new ArrayReader<CogMission>(m_mainMissions);
    public ArrayReader<CogMission> SecondaryMissions => new ArrayReader<CogMission>(m_secondaryMissions);

    [Validate("All missions must be in direct children"), UsedImplicitly]
    protected bool ValidateHasMissionsAsChildren => MainMissions.Union(SecondaryMissions).All(mission => mission.transform.parent == transform);

    [Validate("The director must be disabled in the scene, either itself or by parent objects being disabled"), UsedImplicitly]
    protected bool ValidateIsDisabled => !isActiveAndEnabled;

    [Validate("All game objects of the child missions must be disabled themselves in the scene"), UsedImplicitly]
    protected bool ValidateMissionsAreDisabled => MainMissions.Union(SecondaryMissions).All(mission => !mission.gameObject.activeSelf);

    [Validate("MissionArrays must not contain duplicate elements and a mission must not be in both main and secondary mission arrays"), UsedImplicitly]
    protected bool ValidateMissionsAreUnique => MainMissions.Union(SecondaryMissions).HasUniqueElements();

    [Validate("There must be at least one main mission"), UsedImplicitly]
    protected bool ValidateMissionsNotEmpty => MainMissions.Count > 0;

    /// <summary>
    /// Shared by every director. MissionPool sets it when one of its missions starts, and it is
    /// reset to MinValue when assemblies load and whenever a scene unloads, so a start in one scene
    /// does not delay the next scene.
    /// </summary>
    public static GameTime LastMissionStart { get; set; }

    public float TimeToNextMissionStart => m_nextMissionStart - Time.time;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void HookToSceneUnloadCallback()
    {
        LastMissionStart = GameTime.MinValue;
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += AfterSceneUnloaded;
    }

    private static void AfterSceneUnloaded(UnityEngine.SceneManagement.Scene a)
    {
        LastMissionStart = GameTime.MinValue;
    }

    private void Awake()
    {
        m_mainPool.InitializeIfNeeded(m_mainMissions);
        m_secondaryPool.InitializeIfNeeded(m_secondaryMissions);
        m_onMissionChanged = OnMissionChanged;
    }

    private void OnEnable()
    {
        m_mainPool.UpdateRunningMission();
        m_secondaryPool.UpdateRunningMission();
        CogMission.Changed += m_onMissionChanged;
        ScheduleMissions();
    }

    protected virtual void OnDisable()
    {
        m_onUpdateVersion++;

        CogMission.Changed -= m_onMissionChanged;
    }

    private void Start()
    {
        // Runs after OnEnable and activates only the objects of missions already running, which
        // the validators require to begin disabled.
        m_mainPool.ActivateRunningMissions();
        m_secondaryPool.ActivateRunningMissions();
    }

    protected virtual void ScheduleMissions()
    {
    }

    public void ScheduleMissionStart(bool mainMission)
    {
        var delay = NextMissionDelay();

        m_nextMissionStart = Time.time + delay;

        if (mainMission)
        {
            this.OnUpdate(delay, d => d.StartNewMission(true), d => ref d.m_onUpdateVersion);
        }
        else
        {
            this.OnUpdate(delay, d => d.StartNewMission(false), d => ref d.m_onUpdateVersion);
        }
    }

    private float NextMissionDelay()
    {
        // Example: with now at 100, a main pool that ended at 80 with a 30 second recycle gives
        // 110, and a last start at 95 plus a 10 second interval gives 105, so the delay is 10. A
        // target already in the past becomes the 1 second retry interval.
        float delay = Math.Max(m_mainPool.NextStartTime(m_recycleInterval).Value, m_secondaryPool.NextStartTime(m_recycleInterval).Value);
        delay = Math.Max(delay, LastMissionStart.Value + m_missionInterval);

        return Math.Max(retryInterval, delay - GameTime.Now.Value);
    }

    private void StartNewMission(bool main)
    {
        // Try; if fails, wait 1 seconds between retries
        if (main)
            m_mainPool.TryRunIfNotRunning();
        else
            m_secondaryPool.TryRunIfNotRunning();

        // Runs whether or not the start succeeded, so a failed attempt is tried again after at
        // least retryInterval.
        ScheduleMissions();
    }

    private void OnMissionChanged(CogMission mission)
    {
        if (!mission.IsRunning)
        {
            // Only the pool whose running mission this is records the end; main is checked first
            // and short-circuits the secondary check.
            if (m_mainPool.OnMissionEnded(mission) ||
                m_secondaryPool.OnMissionEnded(mission))
                ScheduleMissions();
        }
    }

    void IPersistentBehaviourLateLoad<Data>.LateLoad(Data data)
    {
        m_mainPool.Load(m_mainMissions, data.MainMissions);
        m_secondaryPool.Load(m_secondaryMissions, data.SecondaryMissions);
    }

    void IPersistentBehaviourBase<Data>.Save(Data data)
    {
        // If not enabled, then inactive missions may not have been disabled covering for an edge case
        m_mainPool.InitializeIfNeeded(m_mainMissions);
        // As for the main pool, this resets only when the array reference differs, so state
        // already loaded or built survives.
        m_secondaryPool.InitializeIfNeeded(m_secondaryMissions);

        data.MainMissions = m_mainPool.Save();
        data.SecondaryMissions = m_secondaryPool.Save();
    }

    public class Data : DataComponent
    {
        public MissionPool.Data MainMissions;
        public MissionPool.Data SecondaryMissions;
    }
}

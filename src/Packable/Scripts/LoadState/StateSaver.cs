/*
 * Saves which packable modules of a train core are open into a numbered group and later restores
 * that layout. Each group is one bit in every module's GroupMask. Save sets the bit on open or
 * opening modules and clears it on the rest. Apply targets Closed for modules outside the group
 * and StandBy for those inside it. RegisterStateSaver receives m_group by reference and may change
 * it, so persistence unregisters in Load and registers again in PostLoad. After a load, the
 * cinematic camera plays until every module reaches its target state.
 */
using System.Collections;
using UnityEngine;

public class StateSaver : NetworkActionBehaviour, IPersistentBehaviour<DataModuleStateSaver>, IPersistentBehaviourPostLoad
{
    /// <summary>
    /// Both actions share these checks: the component is active, the user is within 10 units, and,
    /// when a crew exists, the user has crew access. Without a TrainCrew, anyone passes the access
    /// check.
    /// </summary>
    private static readonly UseConditionList<StateSaver> m_conditions = new UseConditionList<StateSaver>()
    {
        UseConditions.IsComponentActive,
        UseConditions.IsNear(10f),
        { "HasAccess", UseConditionMode.Access,
            x => x.m_crew == null || x.m_crew.CanUse(CurrentUserContext.Current),
            x => HudNotifications.Add("CannotDeployNoAccess")
        },
    };

    private static readonly UseActionList<StateSaver> m_actions = new UseActionList<StateSaver>()
    {
        {"SaveState", m_conditions,
            s => {
                s.SaveState();
            }
        },
        {"LoadState", m_conditions,
            s => {
                s.LoadState();
            },
            s => {
                s.OnLoadRpc();
            }
        },
    };

    private Drillship m_drillship;
    private TrainCinematicCamera m_camera;
    private TrainCrew m_crew;
    private TrainCore m_core;
    [SerializeField]
    private int m_group = -1;
    private int m_deployCount;

    public int                  Group { get => m_group; }
    public int                  DeployedModuleCount { get => m_deployCount; }

    public override UseActionList Actions => m_actions.With(this);

    private void Awake()
    {
        m_drillship = GetComponentInParent<Drillship>();
        m_camera = m_drillship.TryGetComponentSafe<TrainCinematicCamera>();
        m_crew = m_drillship.TryGetComponentSafe<TrainCrew>();
        m_core = m_drillship.TryGetComponentSafe<TrainCore>();

        if (m_core != null)
        {
            m_core.RegisterStateSaver(this, ref m_group);
        }
    }

    private void OnDestroy()
    {
        if (m_core != null)
        {
            m_core.UnregisterStateSaver(this);
        }
    }

    private void Start()
    {
        RefreshDisplay();
    }

    public void AddModule(PackableModule module)
    {
        if (m_group >= 0)
        {
            // With group 2, 1 << 2 = 4 sets bit 2 of the mask. RemoveModule clears the same bit
            // using ~4.
            module.GroupMask |= 1 << m_group;
            RefreshDisplay();
        }
    }

    public void RemoveModule(PackableModule module)
    {
        if (m_group >= 0)
        {
            module.GroupMask &= ~(1 << m_group);
            RefreshDisplay();
        }
    }

    private int GetDeployModuleCount()
    {
        // Counts every module of the core whose mask holds this group's bit, not only the modules
        // added through AddModule.
        if (m_group < 0 || m_core == null) {  return 0; }

        var count = 0;

        foreach (var module in m_core.Modules)
        {
            if (module.HasGroup(m_group))
            {
                ++count;
            }
        }

        return count;
    }

    public void RefreshDisplay()
    {
        m_deployCount = GetDeployModuleCount();
    }

    [Button(ButtonFlags.PlayModeOnly | ButtonFlags.ServerOnly, "Save")]
    private void SaveState()
    {
        if (m_core != null && m_group >= 0)
        {
            StateSaver.Save(m_core, m_group);
        }
    }

    [Button(ButtonFlags.PlayModeOnly | ButtonFlags.ServerOnly, "Load")]
    private void LoadState()
    {
        if (m_core != null && m_group >= 0)
        {
            StateSaver.Apply(m_core, m_group);
        }
    }

    private void OnLoadRpc()
    {
        // The camera plays only when the saved layout is not already in place, so a load that
        // changes nothing shows no sequence.
        if (!IsApplied(m_core, m_group) && m_camera != null)
        {
            m_camera.ActivateCamera(CinematicCameraMode.StateLoad);
            m_camera.StartCoroutine(DeactivateCinematicCamera(m_camera, m_core));
        }
    }

    /// <summary>
    /// Waits one second, then polls every quarter second until HasFinished is true, then waits one
    /// more second before switching the camera off. The coroutine is started on the camera, so it
    /// belongs to that component.
    /// </summary>
    private IEnumerator DeactivateCinematicCamera(TrainCinematicCamera camera, TrainCore core)
    {
        yield return Yield.WaitForSecond;
        while (!HasFinished(core))
        {
            yield return Yield.WaitForQuarterSecond;
        }
        yield return Yield.WaitForSecond;
        camera.DeactivateCamera();
    }

    public static bool HasFinished(TrainCore core)
    {
        foreach (var module in core.Modules)
        {
            if (module.CurrentState != module.TargetState)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Clears this group's bit from every module, which empties the saved layout.
    /// </summary>
    public static void Reset(TrainCore core, int group)
    {
        foreach (var module in core.Modules) 
        {
            module.GroupMask &= ~(1 << group);
        }
    }

    public static void Save(TrainCore core, int group)
    {
        foreach (var module in core.Modules) 
        { 
            // A module that is still opening counts as open, so it is saved as part of the layout.
            if (module.IsOpened || module.CurrentState == PackableState.Opening)
            {
                module.GroupMask |= (1 << group);
            }
            else if (module.HasGroup(group))
            {
                module.GroupMask &= ~(1 << group);
            }
        }
    }

    public static bool IsApplied(TrainCore core, int group)
    {
        foreach (var module in core.Modules)
        {
            // A module in the group must be opened and any other module must be closed. A module
            // still moving in either direction makes this false.
            if (module.HasGroup(group) ? !module.IsOpened : !module.IsClosed)
            {
                return false;
            }
        }

        return true;
    }

    public static void Apply(TrainCore core, int group)
    {
        // All close orders are issued in a first pass, before any module is sent to StandBy.
        foreach (var module in core.Modules) { if (!module.HasGroup(group)) { module.TargetState = PackableState.Closed; } }
        foreach (var module in core.Modules) { if ( module.HasGroup(group)) { module.TargetState = PackableState.StandBy; } }
    }

    void IPersistentBehaviourBase<DataModuleStateSaver>.Save(DataModuleStateSaver data)
    {
        data.Group = m_group;
    }

    void IPersistentBehaviour<DataModuleStateSaver>.Load(DataModuleStateSaver data)
    {
        if (m_core != null)
        {
            m_core.UnregisterStateSaver(this);
        }

        // Only the stored index is taken here. PostLoad registers with the core again, which may
        // adjust the index, and then recounts the modules.
        m_group = data.Group;
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        if (m_core != null)
        {
            m_core.RegisterStateSaver(this, ref m_group);
        }

        RefreshDisplay();
    }
}

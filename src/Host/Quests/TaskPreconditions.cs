using Rock;
using UnityEngine;
using UnityEngine.Assertions;
using Dorvoria.Essential;
using Dorvoria.Station;
using Dorvoria.Vehicle;

/// <summary>
/// Enumeration of preconditions to check and to provide actions for, if not fulfilled
/// </summary>
public enum Precondition
{
    /// <summary>
    /// No eruption imminent block/surface warning and no eruption detected
    /// </summary>
    IslandSafe,

    /// <summary>
    /// Player not on void level, inside submarine or boarded drillship
    /// </summary>
    PlayerOnSurface,

    /// <summary>
    /// Quest specific, if drillship necessary, not only the fallback submarine
    /// </summary>
    HasDrillship,

    /// <summary>
    /// Prerequisite to pick up items or use essential, which use the facility inventory
    /// </summary>
    FacilityOnSurface,

    /// <summary>
    /// In addition to being on the surface, essentials shall be working
    /// </summary>
    FacilityOperational,

    /// <summary>
    /// Checks that there is enough energy to perform the essential in addition
    /// to all other basic requirements
    /// </summary>
    FacilityOperationalWithEnergy
}

/// <summary>
/// Task to fulfil certain preconditions to solve the quest
/// </summary>
public class TaskPreconditions : TaskScript<Precondition>
{
    /// <summary>
    /// Progress text and information, when waiting for eruption
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_waitEruption = null;

    /// <summary>
    /// Progress text and information, when outside submarine, which is required
    /// to solve a quest
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_leaveSubmarine = null;

    /// <summary>
    /// Progress text and information, when necessary essentials are missing
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_essentialsMissing = null;

    /// <summary>
    /// Progress text and information, when facility is out of energy
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_noEnergy = null;
   
    /// <summary>
    /// The required minimum energy level (0..1)
    /// </summary>
    [SerializeField]
    private float m_requiredEnergyLevel = 0.1f;

    /// <summary>
    /// Progress text and information, when drillship is required to solve a quest, 
    /// but no drillship is present at all
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_noDrillship = null;

    /// <summary>
    /// Task Go Surface instance
    /// </summary>
    [SerializeField, NotNull]
    private TaskGoSurface m_taskGoSurface = null;

    // event used to determine, if essentials are missing
    [SerializeField, NotNull]
    private EssentialEventQuest m_eventEssentialsMissing = null;
    
    
    /// <summary>
    /// Event used to determine, if essentials are missing
    /// </summary>
    public EssentialEventQuest EssentialsMissing
    {
        get { return m_eventEssentialsMissing; }
    }
    
    /// <summary>
    /// The required minimum energy level (0..1)
    /// </summary>
    public float RequiredEnergyLevel
    {
        get { return m_requiredEnergyLevel; }
    }

    #region TaskScript<Precondition>, ITaskScript
    /// <summary>
    /// Updates task progress
    /// </summary>
    /// <param name="precondition">The precondition to check and solve, if not fulfilled</param>
    /// <returns>True, if the task is completed</returns>
    protected override bool OnUpdateProgress(in Precondition precondition)
    {
        switch (precondition)
        {
            case Precondition.IslandSafe:
                return IslandSafe();
            case Precondition.PlayerOnSurface:
                return PlayerOnSurface();
            case Precondition.HasDrillship:
                return HasDrillship();
            case Precondition.FacilityOnSurface:
                return FacilityOnSurface();
            case Precondition.FacilityOperational:
                return FacilityOperational();
            case Precondition.FacilityOperationalWithEnergy:
                return FacilityOperational() && WithEnergy();
            default:
                return IslandSafe();
        }
    }
    #endregion
    
    private bool IslandSafe()
    {
        if (DorvoriaQuestContext.SceneBinding.IsEruptionWarning)
        {
            Actions.Add(m_waitEruption, DorvoriaQuestContext.SceneBinding.EruptionProgressContinuous);
            return false;
        }

        return true;
    }

    private bool WithEnergy()
    {
        if (DorvoriaQuestContext.PlayerBinding.Facility.TryGetComponentSafe(out TrainRuntime runtime))
        {
            if (runtime.EnergyLevel < m_requiredEnergyLevel)
            {
                Actions.Add(m_noEnergy, Progress.Discrete(runtime.Energy, 
                    Mathf.CeilToInt(runtime.MaxEnergy * m_requiredEnergyLevel)));
                return false;
            }
        }

        return true;
    }
    
    private bool HasDrillship()
    {
        if (DorvoriaQuestContext.PlayerBinding.Drillship == null)
        {
            Actions.Add(m_noDrillship, Progress.False);
            return false;
        }

        return true;
    }
    
    private bool FacilityOnSurface()
    {
        if (DorvoriaQuestContext.SceneBinding.IsEruptionWarning)
        {
            if (DorvoriaQuestContext.PlayerBinding.Facility == DorvoriaQuestContext.SceneBinding.Submarine 
                && DorvoriaQuestContext.PlayerBinding.IsInsideSubmarine)
                return true;

            Actions.Add(m_waitEruption, DorvoriaQuestContext.SceneBinding.EruptionProgressContinuous);
            return false;
        }
        
        if (DorvoriaQuestContext.PlayerBinding.Facility == DorvoriaQuestContext.SceneBinding.Submarine)
            return true;

        if (!m_taskGoSurface.UpdateProgress(TaskGoFlags.Finish))
            return false;

        return true;
    }
    
    private bool FacilityOperational()
    {
        if (!FacilityOnSurface())
            return false;

        if (QuestBehaviour.Quest.Manager.IsActive(m_eventEssentialsMissing))
        {
            Actions.Add(m_essentialsMissing, Progress.False);
            return false;
        }

        return true;
    }
    
    private bool PlayerOnSurface()
    {
        if (DorvoriaQuestContext.SceneBinding.IsEruptionWarning)
        {
            Actions.Add(m_waitEruption, DorvoriaQuestContext.SceneBinding.EruptionProgressContinuous);
            return false;
        }

        if (DorvoriaQuestContext.PlayerBinding.IsInsideSubmarine)
        {
            Actions.Add(m_leaveSubmarine, Progress.False,
                QuestExtensions.GetMarkerWaypoint(
                    DorvoriaQuestContext.SceneBinding.SubmarinePathOutside.Waypoints));
            return false;
        }

        if (DorvoriaQuestContext.PlayerBinding.BoardedDrillship.TryGetComponentSafe(out TrainCrew crew)
            && crew.CanUse(QuestBehaviour.Player))
            return m_taskGoSurface.UpdateProgress(TaskGoFlags.None);

        return true;
    }
}

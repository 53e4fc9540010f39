/*
 * Guides a player to shelter during an eruption and out again afterwards. The normalized eruption
 * progress decides the phase: below 1 the player is told to hide, and at 1 or above the player is
 * told to leave. Players without a drillship go through HideSubmarine; players with one go through
 * HideUnderground, which weighs the drillship's movement against where the player stands. Each
 * helper call adds exactly one task. The event completes only when there is no warning and more
 * than m_postNotification has passed since the eruption, so the leave task stays visible for that
 * window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class E02_Eruption : EventQuest
{
    [SerializeField]
    [Tooltip("Length of notification to leave when it's safe")]
    private float m_postNotification = 10f;

    [SerializeField, NotNull]
    private List<ItemDefinition> m_periscope;

    [SerializeField, NotNull]
    private List<ItemDefinition> m_controlPanel;

    [SerializeField, NotNull]
    private TaskDescription m_submarineHide;
    
    [SerializeField, NotNull]
    private TaskDescription m_submarineCloseDoor;

    [SerializeField, NotNull]
    private TaskDescription m_submarineWait;
    
    [SerializeField, NotNull]
    private TaskDescription m_submarineLeave;
    
    [SerializeField, NotNull]
    private TaskDescription m_drillshipCall;

    [SerializeField, NotNull]
    private TaskDescription m_drillshipGoSafe;
    
    [SerializeField, NotNull]
    private TaskDescription m_drillshipGoSafeCore;

    [SerializeField, NotNull]
    private TaskDescription m_drillshipGoingSafe;

    [SerializeField, NotNull]
    private TaskDescription m_drillshipGoingDanger;

    [SerializeField, NotNull]
    private TaskDescription m_drillshipWait;

    [SerializeField, NotNull]
    private TaskDescription m_drillshipLeave;

    public override QuestState UpdateProgress(bool isActive)
    {
        // Both parts are needed: without the time check the event would end as soon as the warning
        // clears, before the leave task could be shown.
        if (!DorvoriaQuestContext.SceneBinding.IsEruptionWarning && Island.Current.TimeSinceEruption > m_postNotification)
            return QuestState.Completed;

        var progress = DorvoriaQuestContext.SceneBinding.EruptionProgress.NormalizedProgress;

        if (DorvoriaQuestContext.PlayerBinding.Drillship == null)
            HideSubmarine(progress);
        else
            HideUnderground(progress);

        return QuestState.Active;
    }

    private bool HideSubmarine(float progress)
    {
        // Inside the top section, CurrentState true on the door leads to the close-door task, so
        // true means open. Outside the submarine entirely, the hide task points at an inside
        // waypoint. Otherwise the player is hidden and waits, with task progress following the
        // eruption progress.
        if (progress < 1f)
        {
            var hidden = false;

            if (DorvoriaQuestContext.PlayerBinding.IsInsideSubmarineTop)
            {
                if (DorvoriaQuestContext.SceneBinding.SubmarineDoor.CurrentState)
                {
                    Actions.Add(m_submarineCloseDoor, Progress.False,
                        m_submarineCloseDoor.GetMarkerStatic(DorvoriaQuestContext.SceneBinding.Submarine.gameObject));
                    
                    return false;
                }

                hidden = true;
            }
            else
            {
                if (!DorvoriaQuestContext.PlayerBinding.IsInsideSubmarine)
                {
                    var waypoint = DorvoriaQuestContext.SceneBinding.SubmarinePathInside.Waypoints
                        .GetMarkerWaypoint("", 4f);
                    
                    Actions.Add(m_submarineHide, Progress.False, waypoint);
                    return false;
                }

                hidden = true;
            }

            if (hidden)
            {
                Actions.Add(m_submarineWait, Progress.Continuous(progress),
                    GetPeriscope(DorvoriaQuestContext.SceneBinding.Submarine));
            }

            return false;
        }
        
        // Once progress reaches 1 the leave task is added with no target marker.
        Actions.Add(m_submarineLeave, Progress.False, (NetworkIdentity)null);
        return false;
    }

    private bool HideUnderground(float progress)
    {
        if (progress < 1f)
        {
            // underGround means the drillship is marked safe and has either finished moving or is
            // not heading for the surface. toGround and toSurface both mean it is still moving,
            // down or up. hasTransport is false while it is deploying or packing. For example, a
            // drillship still descending (HasFinished false, TargetSurface false) gives toGround
            // true, and gives underGround true only if IsSafe is already set.
            var runtime = DorvoriaQuestContext.PlayerBinding.Drillship.GetComponent<Train>();
            var underGround = DorvoriaQuestContext.PlayerBinding.Drillship.IsSafe &&
                              (runtime.HasFinished || !runtime.TargetSurface);
            var toGround = !runtime.HasFinished && !runtime.TargetSurface;
            var toSurface = !runtime.HasFinished && runtime.TargetSurface;
            var hasTransport = runtime.State != TrainState.Deploy && runtime.State != TrainState.Pack;

            // && binds tighter than ||, so this reads as: inside the submarine, or in its top
            // section with the door closed.
            if (DorvoriaQuestContext.PlayerBinding.IsInsideSubmarine ||
                DorvoriaQuestContext.PlayerBinding.IsInsideSubmarineTop &&
                !DorvoriaQuestContext.SceneBinding.SubmarineDoor.CurrentState)
            {
                if (underGround)
                {
                    Actions.Add(m_submarineWait, Progress.Continuous(progress),
                        GetPeriscope(DorvoriaQuestContext.SceneBinding.Submarine));
                    return false;
                }

                // If the drillship is at or heading to the surface, a sheltered submarine player
                // falls through to the drillship checks below.
                if (toGround)
                {
                    Actions.Add(m_drillshipGoingSafe, Progress.False, (NetworkIdentity)null);
                    return false;
                }
            }

            var isInsideDrillship = DorvoriaQuestContext.PlayerBinding.IsInsideDrillship;

            // The checks below run in priority order. Waiting comes first when the player is
            // aboard an underground drillship. Next is a warning when aboard one heading up,
            // marked on the control panel or, failing that, the first segment. Then going-safe
            // while it packs or descends with the player aboard. Then a call task when it is or
            // will be underground and can move. Last, the player is sent to the facility's control
            // panel.
            if (underGround && isInsideDrillship)
            {
                Actions.Add(m_drillshipWait, Progress.Continuous(progress),
                    GetPeriscope(DorvoriaQuestContext.PlayerBinding.Drillship));
                return false;
            }

            if (toSurface && isInsideDrillship)
            {
                Actions.Add(m_drillshipGoingDanger, Progress.False, GetControlPanel(DorvoriaQuestContext.PlayerBinding
                    .Drillship, DorvoriaQuestContext.PlayerBinding.FirstSegment));
                return false;
            }

            // Packing shows the going-safe task even to a player who is not aboard.
            if (runtime.State == TrainState.Pack || (isInsideDrillship && toGround))
            {
                Actions.Add(m_drillshipGoingSafe, Progress.False, (NetworkIdentity)null);
                return false;
            }
            
            if ((underGround || toGround) && !isInsideDrillship && hasTransport)
            {
                Actions.Add(m_drillshipCall, Progress.False, (NetworkIdentity)null);
                return false;
            }

            // GetControlPanel is called with no default here, so a facility with no control panel
            // module returns null and reaches the fallback below.
            var panel = GetControlPanel(DorvoriaQuestContext.PlayerBinding.Facility);

            if (panel != null)
            {
                Actions.Add(m_drillshipGoSafe, Progress.False, panel);
                return false;
            }

            // Fallback scenario where player faciliy has no explicit control panel
            Actions.Add(m_drillshipGoSafeCore, Progress.False, DorvoriaQuestContext.PlayerBinding.FirstSegment);
            return false;
        }

        Actions.Add(m_drillshipLeave, Progress.False, (NetworkIdentity)null);
        return false;
    }

    private NetworkIdentity GetPeriscope(Drillship drillship)
    {
        // Looks up a periscope module on the given drillship, passing the player's transform; a
        // null result leaves the wait task without a marker target.
        var module = ModuleHelper.FindModule(drillship, m_periscope, QuestBehaviour.Player.transform);

        if (module == null)
            return null;
        
        return module.netIdentity;
    }

    /// <summary>
    /// When no control panel module is found, defaultValue is returned; one caller uses this to
    /// fall back to the drillship's first segment.
    /// </summary>
    private NetworkIdentity GetControlPanel(Drillship drillship, NetworkIdentity defaultValue = null)
    {
        var module = ModuleHelper.FindModule(drillship, m_controlPanel, QuestBehaviour.Player.transform);

        if (module == null)
            return defaultValue;
        
        return module.netIdentity;
    }
}

/*
 * Guides the player to take the drillship's train underground. It completes when a boarded
 * player's train is in Underground or Travel state. It shows progress while packing, or while a
 * boarded player rides an unfinished underground move. It asks an unboarded player to call a
 * packed or deploying train. Otherwise it points to a control panel module, or to the first wagon
 * when none is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class TaskGoUnderground : TaskScript<TaskGoFlags>
{
    [SerializeField, NotNull]
    List<ItemDefinition> m_controlPanel;

    [NotNull, SerializeField]
    TaskDescription m_goAction;

    [NotNull, SerializeField]
    TaskDescription m_goCoreAction;

    [NotNull, SerializeField]
    TaskDescription m_goingAction;

    [NotNull, SerializeField]
    TaskDescription m_callAction;

    protected override bool OnUpdateProgress(in TaskGoFlags flags)
    {
        var drillship = DorvoriaQuestContext.PlayerBinding.Facility;
        var train = drillship.TryGetComponentSafe<Train>();

        bool atSurface = (train.State & (TrainState.Underground | TrainState.Travel)) != 0;
        bool trainPacked = (train.State & (TrainState.Deploy | TrainState.Pack)) != 0;
        bool boarded = DorvoriaQuestContext.PlayerBinding.BoardedDrillship == drillship;
        
        bool finish = (flags & TaskGoFlags.Finish) != 0;
        bool traveling = !train.HasFinished && !train.TargetSurface;
        
        // Only a boarded player counts as done. Without Finish the state alone is enough; with
        // Finish, HasFinished must also be true.
        if (atSurface && boarded)
        {
            if (train.HasFinished || !finish)
                return true;
        }
        
        // && binds tighter than ||, so exact Pack state shows progress whether or not the player
        // has boarded.
        if (train.State == TrainState.Pack || boarded && traveling)
        {
            Actions.Add(m_goingAction, GetGoingUndergroudProgress(train));
            return false;
        }
        
        // An unboarded player must call the train before its controls can be used.
        if (((atSurface || traveling) && !boarded) && trainPacked)
        {
            Actions.Add(m_callAction);
            return false;
        }

        var controlPanel = GetControlPanel();
        if (controlPanel != null)
        {
            Actions.Add(m_goAction, identity: controlPanel.netIdentity);
        }
        else
        {
            // With no wagons the hint has no target identity.
            NetworkIdentity identity = train.Wagons.WagonCount == 0 ? null : train.Wagons[0].Identity;
            Actions.Add(m_goCoreAction, identity: identity);
        }
        
        return false;
    }
    
    Progress GetGoingUndergroudProgress(Train train)
    {
        // Capped at 0.999 so the hint does not read complete before the task itself finishes.
        return Progress.Continuous(Mathf.Clamp(train.GetUndergroundProgress(), 0f, 0.999f));
    }

    GridModule GetControlPanel()
    {
        return DorvoriaQuestContext.PlayerBinding.Facility.FindModule(m_controlPanel, QuestBehaviour.Player.transform);
    }
}

/*
 * Guides the player to bring the drillship's train to the surface. Checks run in order. A train in
 * Deploy state ends the task unless Finish is set and it has not finished. A surface-bound move
 * still running shows progress. A deploying or packing train the player has not boarded asks them
 * to call it. Otherwise CanSurface picks go-up or travel-to-site hints. These point at a matching
 * module, or at the first wagon through a HUD-only marker when none is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class TaskGoSurface : TaskScript<TaskGoFlags>
{
    [NotNull, SerializeField] 
    TaskDescription m_travelToSite;
    
    [NotNull, SerializeField]
    TaskDescription m_travelToSiteCore;

    [NotNull, SerializeField]
    List<ItemDefinition> m_pilotSeat = new List<ItemDefinition>();

    [NotNull, SerializeField]
    List<ItemDefinition> m_pilotSeatAndLevers = new List<ItemDefinition>();

    [NotNull, SerializeField]
    TaskDescription m_goUpAction;
    
    [NotNull, SerializeField]
    TaskDescription m_goUpCore;
    
    [NotNull, SerializeField]
    TaskDescription m_goingAction;

    [NotNull, SerializeField]
    TaskDescription m_callAction;
    
    protected override bool OnUpdateProgress(in TaskGoFlags flags)
    {
        var drillship = DorvoriaQuestContext.PlayerBinding.Facility;
        var train = drillship.TryGetComponentSafe<Train>();

        // With no wagons the marker identity is null.
        NetworkIdentity markerIdentity = train.Wagons.WagonCount == 0 ? null : train.Wagons[0].Identity;
        
        // True when either the Deploy or Pack flag is set.
        bool trainPacked = (train.State & (TrainState.Deploy | TrainState.Pack)) != 0;
        bool boarded = DorvoriaQuestContext.PlayerBinding.BoardedDrillship == drillship;
        
        bool finish = (flags & TaskGoFlags.Finish) != 0;
        // Traveling means a move toward the surface that has not finished yet.
        bool traveling = !train.HasFinished && train.TargetSurface;
        
        // Without Finish, reaching Deploy state is enough; with Finish, HasFinished must also be
        // true.
        if (train.State == TrainState.Deploy)
        {
            if(train.HasFinished || !finish)
                return true;
        }
        
        if (traveling)
        {
            Actions.Add(m_goingAction, GetGoingSurfaceProgress(train));
            return false;
        }
        
        if (trainPacked && !boarded)
        {
            Actions.Add(m_callAction);
            return false;
        }

        // Go-up hints accept a pilot seat or a lever, while travel-to-site hints look only for a
        // pilot seat.
        if (train.CanSurface)
        {
            var controlPanel = GetPilotSeatOrLever();

            if (controlPanel != null)
            {
                Actions.Add(m_goUpAction, identity: controlPanel.netIdentity);
            }
            else
            {
                var markerData = m_goUpCore.GetMarkerHudOnly(markerIdentity);
                Actions.Add(m_goUpCore, marker: markerData);
            }
        }
        else
        {
            var pilotSeat = GetPilotSeat();

            if (pilotSeat != null)
            {
                Actions.Add(m_travelToSite, identity: pilotSeat.netIdentity);
            }
            else
            {
                var markerData = m_travelToSiteCore.GetMarkerHudOnly(markerIdentity);
                Actions.Add(m_travelToSiteCore, marker: markerData);
            }
        }
        
        return false;
    }
    
    Progress GetGoingSurfaceProgress(Train train)
    {
        // Capped at 0.999 so the hint never reads complete during travel. Outside Surface state it
        // shows 0.
        if(train.State == TrainState.Surface)
            return Progress.Continuous(Mathf.Clamp(train.GetSurfaceProgress(), 0f, 0.999f));
        
        return Progress.Continuous(0f);
    }

    GridModule GetPilotSeat()
    {
        return DorvoriaQuestContext.PlayerBinding.Facility.FindModule(m_pilotSeat, QuestBehaviour.Player.transform);
    }
    
    GridModule GetPilotSeatOrLever()
    {
        return DorvoriaQuestContext.PlayerBinding.Facility.FindModule(m_pilotSeatAndLevers, QuestBehaviour.Player.transform);
    }
}

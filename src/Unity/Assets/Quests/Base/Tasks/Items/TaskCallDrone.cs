/*
 * Ensures a helper drone docked in one of the listed facility modules is working. During the
 * module scan, a qualifying drone that is Working ends the task. A qualifying drone with a
 * destination shows a wait hint with its travel progress. Otherwise the last qualifying idle drone
 * is called once the hand-computer app task is satisfied. With no qualifying drone, a no-drones
 * hint names the first module item.
 */
using System.Collections.Generic;
using UnityEngine;

public class TaskCallDrone : TaskScriptList<ItemDefinition>
{
    [SerializeField, NotNull]
    TaskDescription m_callAction;
    [SerializeField, NotNull]
    TaskDescription m_waitAction;
    [SerializeField, NotNull]
    TaskDescription m_noDrones;

    [SerializeField, NotNull]
    ComputerAppItem m_callDroneAppItem;
    [SerializeField, NotNull]
    TaskActivateApp m_taskActivateApp;

    //Settings
    [SerializeField, Tooltip("Whether drone must have at least one item in inventory")]
    bool m_mustHaveItems;

    [HelpBox("Data should contain list of module items, which deploy the drone")]
    protected string Info { get; }

    protected override bool OnUpdateProgress(in List<ItemDefinition> moduleItems)
    {
        if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.FacilityOperational))
            return false;

        // Holds the item of a qualifying idle drone; a later match overwrites an earlier one.
        ItemDefinition callID = null;

        foreach (var module in DorvoriaQuestContext.PlayerBinding.Facility.GetModules())
        {
            if (moduleItems.Contains(module.Item) && module.TryGetComponentSafe<HelperDroneModule>(out var dockingModule))
            {
                // Drones that fail the item requirement are skipped as if absent.
                if (dockingModule.Drone && HasRequiredItems(dockingModule.Drone))
                {
                    if(dockingModule.Drone.CurrentState == HelperDroneState.Working)
                        return true;
                    
                    if (dockingModule.Drone.HasDestination)
                    {
                        Actions.Add(m_waitAction, dockingModule.Drone.Item, Progress.Continuous(dockingModule.Drone.GetTravelProgress(out _)));
                        return false;
                    }
                        
                    callID = dockingModule.Drone.Item;
                }
            }
        }

        if (callID != null)
        {
            // The call hint appears only after the app task reports the call app active on an
            // equipped hand computer.
            if (!m_taskActivateApp.UpdateProgress(new TaskActivateApp.Data()
            {
                AppItem = m_callDroneAppItem,
                ActivateApp = true,
                EquipHandComputer = true
            }))
            {
                return false;
            }
            
            Actions.Add(m_callAction, callID);
            return false;
        }
        
        // moduleItems needs at least one entry for this hint.
        Actions.Add(m_noDrones, moduleItems[0]);
        return false;
    }

    bool HasRequiredItems(HelperDrone drone)
    {
        // With m_mustHaveItems off, every drone qualifies. Otherwise a drone needs an Inventory
        // with at least one used slot.
        return !m_mustHaveItems || (drone.TryGetComponent<Inventory>(out var inventory) && inventory.UsedSlotCount > 0);
    }
}

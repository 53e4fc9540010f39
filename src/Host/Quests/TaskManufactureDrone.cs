using System.Collections.Generic;
using Rock;
using UnityEngine;
using UnityEngine.Assertions;
using Dorvoria.Vehicle.Module;
using Dorvoria.Essential;

/// <summary>
/// Task for building and deploying drones
/// </summary>
public class TaskManufactureDrone : TaskScriptList<ItemDefinition>
{
    /// <summary>
    /// Progress text and progress information, if drone successfully manufactured
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_buildAction = null;

    /// <summary>
    /// Progress text and progress information, if required drone modules are missing
    /// </summary>
    [SerializeField, NotNull]
    private TaskDescription m_missingModuleAction = null;

    /// <summary>
    /// Info text displayed in the database
    /// </summary>
    [HelpBox("Data should contain list of module items, which manufacture the drone", 21)]
    protected string Info
    {
        get;
    }
    
    /// <summary>
    /// Updates task progress
    /// </summary>
    /// <param name="moduleItems">List whose content determine holds the target object</param>
    /// <returns>True, if the task is completed</returns>
    protected override bool OnUpdateProgress(in List<ItemDefinition> moduleItems)
    {
        var preconditions = DorvoriaQuestContext.SceneBinding.Preconditions;
        if (!preconditions.UpdateProgress(Precondition.FacilityOperational))
            return false;

        ClosestHelper<HelperDroneManufacturing> closestHelper = 
            new ClosestHelper<HelperDroneManufacturing>(
                QuestBehaviour.Player.transform.position);

        var modules = DorvoriaQuestContext.PlayerBinding.Facility.GetModules();
        foreach (GridModule module in modules)
        {
            if (!moduleItems.Contains(module.Item) ||
                !module.TryGetComponentSafe(out HelperDroneManufacturing helper))
                continue;
                
            if (helper.DroneModule.Drone != null)
                return true;
            
            closestHelper.Include(helper);
        }
        
        if (closestHelper.Result != null)
        {
            Actions.Add(m_buildAction, closestHelper.Result.Prefab.Item, 
                Progress.Continuous(closestHelper.Result.Progress),
                closestHelper.Result.netIdentity);
            
            return false;
        }

        Actions.Add(m_missingModuleAction, moduleItems[0], Progress.False);
        
        return false;
    }
}

/*
 * Completes when any facility module whose item is in the list has an opened packable module. An
 * empty list counts as done. Otherwise it hands the nearest unopened match to TaskDeploy, or asks
 * the player to build an item when no module matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class TaskDeployAny : TaskScriptList<ItemDefinition>
{
    [SerializeField, NotNull]
    TaskDescription m_buildAction;

    [SerializeField, NotNull]
    TaskDeploy m_taskDeploy;

    protected override bool OnUpdateProgress(in List<ItemDefinition> items)
    {
        if (items.Count == 0)
            return true;

        var helper = new ClosestHelper<PackableModule>(QuestBehaviour.Player.transform.position);

        foreach (var module in DorvoriaQuestContext.PlayerBinding.Facility.GetModules())
        {
            if (items.Contains(module.Item) && module.TryGetComponentSafe<PackableModule>(out var packableModule))
            {
                // One opened match is enough, so the scan stops here without picking a closest
                // module.
                if (packableModule.IsOpened)
                    return true;
                
                helper.Include(packableModule);
            }
        }

        if (helper.Result != null)
            return m_taskDeploy.UpdateProgress(helper.Result);

        // Only the first listed item is suggested for building.
        Actions.Add(m_buildAction, items[0]);
        return false;
    }
}

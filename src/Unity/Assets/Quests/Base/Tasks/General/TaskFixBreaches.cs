/*
 * Points the player at the closest breached module in the list. The task completes only when no
 * closest module is found. When the fix item is meant for others, a hint naming those players is
 * posted. Otherwise the player first equips the fix tool through TaskEquip, then gets a top or
 * side hint chosen by the breach's exterior direction.
 */
using System.Collections.Generic;
using Rock.Pooling;
using UnityEngine;

public class TaskFixBreaches : TaskScriptList<GridModule>
{
    //Specific actions
    [SerializeField, NotNull]
    ItemDefinition m_fixBreachItem;

    [SerializeField, NotNull] 
    TaskDescription m_fixBreachTopAction;
    
    [SerializeField, NotNull] 
    TaskDescription m_fixBreachSideAction;
    
    [SerializeField, NotNull]
    TaskDescription m_fixBreachOthers;

    [SerializeField, NotNull]
    TaskEquip m_taskEquip;
    
    [SerializeField] 
    AxisFlags m_topDirection = AxisFlags.Up;

    public ItemDefinition FixBreachItem => m_fixBreachItem;

    protected override bool OnUpdateProgress(in List<GridModule> modules)
    {
        if(!ModuleHelper.TryGetClosestModule(modules, QuestBehaviour.Player.transform.position, out var index, out var breach))
            return true;

        if (DorvoriaQuestContext.PlayerBinding.IsForOthers(m_fixBreachItem, out var players))
        {
            // With 5 modules and the closest at index 1, progress is Discrete(4, 5).
            Actions.Add(m_fixBreachOthers, Progress.Discrete(modules.Count - index, modules.Count), breach.netIdentity, players);
        }
        else
        {
            if (!m_taskEquip.UpdateProgress(true))
                return false;
        
            // Only an exact match with m_topDirection uses the top hint; every other direction
            // gets the side hint.
            var desc = breach.ExteriorDirection == m_topDirection ? m_fixBreachTopAction : m_fixBreachSideAction;
            Actions.Add(desc, Progress.Discrete(modules.Count - index, modules.Count), breach.netIdentity);
        }

        return false;
    }
}

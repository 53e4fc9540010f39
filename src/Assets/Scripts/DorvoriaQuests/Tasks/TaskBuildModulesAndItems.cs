/*
 * Module building that also requires extra items to be present in the group and online cargo,
 * producing missing modules and extra items together and then taking and placing only the modules.
 * Quest stage 10 marks that production is done: it is set after production succeeds, stops extra
 * items being requested again, and lets the task finish on module count alone. SkipCondition
 * checks only the module count.
 */
using Rock;
using System.Collections.Generic;
using UnityEngine;

public class TaskBuildModulesAndItems : TaskScript<TaskBuildModulesAndItems.Arguments>, IQuestSkipCondition
{
    [System.Serializable] public struct Arguments
    {
        [NotNull] public List<ItemDefinition> Modules;
        public int RequiredCount;
        public List<InventoryItem> ExtraItems;
    }

    [SerializeField, NotNull] private TaskDescription m_placeAction;
    [SerializeField, NotNull] private TaskDescription m_placeOthers;

    [SerializeField, NotNull] private TaskProduce m_taskProduce;
    [SerializeField, NotNull] private TaskTakeItems m_taskTakeItems;
    [SerializeField, NotNull] private TaskEquip m_taskEquip;

    private List<InventoryItem> m_tmpItems = new List<InventoryItem>();

    bool IQuestSkipCondition.SkipCondition()
    {
        var args = GetRootArguments();
        if(args.Modules.Count == 0)
            return true;
        return ModuleHelper.GetObjectCount(DorvoriaQuestContext.PlayerBinding.FacilityRuntime, args.Modules) >= args.RequiredCount;
    }

    protected override bool OnUpdateProgress(in Arguments args)
    {
        if(args.Modules.Count == 0)
            return true;

        // Holds a count of built modules, not a flag.
        var isModuleBuilt = ModuleHelper.GetObjectCount(DorvoriaQuestContext.PlayerBinding.FacilityRuntime, args.Modules);
        if(isModuleBuilt >= args.RequiredCount)
        {
            // With enough modules, also needs the extra items or a stage of 10 or more; e.g.
            // modules built at stage 10 finish even if the extra items have since been spent.
            if(ItemHelper.CalculateProgress(args.ExtraItems, DorvoriaQuestContext.PlayerBinding.GroupAndOnlineCargo).IsCompleted
                //Just to make sure no quest will end up in error state
                || QuestBehaviour.Quest.Stage >= 10)
            {
                return true;
            }
        }

        using var _ = m_tmpItems.Temporary();

        // When enough modules are built but extra items are missing, only the extra items are
        // requested.
        if(args.RequiredCount > isModuleBuilt)
            m_tmpItems.Add(new InventoryItem(args.Modules[0], args.RequiredCount - isModuleBuilt));

        //At stage 10, the extra items are already produced. We are leaving this here to make sure the save runs right
        if(QuestBehaviour.Quest.Stage < 10)
            foreach(var item in args.ExtraItems)
                m_tmpItems.Add(item);

        if(!m_taskProduce.UpdateProgress(m_tmpItems))
            return false;

        //Mark stage so that later saves do not cause errors
        QuestBehaviour.Quest.Stage = 10;

        //Track only the modules specified by our modules
        m_tmpItems.Clear();

        if(args.RequiredCount > isModuleBuilt)
            m_tmpItems.Add(new InventoryItem(args.Modules[0], args.RequiredCount - isModuleBuilt));

        // Reached only after production succeeded, so the stage is already 10 from here on.
        if(!m_taskTakeItems.UpdateProgress(m_tmpItems, null))
            return false;

        if(DorvoriaQuestContext.PlayerBinding.IsForOthers(new InventoryItem(args.Modules[0], 1), out var othersTarget))
            Actions.Add(m_placeOthers, args.Modules[0], target: othersTarget);

        else
        {
            if(!m_taskEquip.UpdateProgress(true))
                return false;

            Actions.Add(m_placeAction, args.Modules[0]);
        }

        return false;
    }
}

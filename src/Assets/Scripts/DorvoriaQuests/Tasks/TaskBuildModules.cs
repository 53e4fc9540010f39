/*
 * Quest task that requires the facility to hold at least RequiredCount objects from a list of
 * module definitions, chaining sub-tasks to produce, take, and then place the first listed module.
 * SkipCondition and OnUpdateProgress use the same count check, and an empty module list counts as
 * done. Each step returns false until its sub-task completes, so only the earliest unfinished step
 * adds actions.
 */
using Rock;
using System.Collections.Generic;
using UnityEngine;

public class TaskBuildModules : TaskScript<TaskBuildModules.Arguments>, IQuestSkipCondition
{
    [System.Serializable] public struct Arguments
    {
        [NotNull] public List<ItemDefinition> Modules;
        public int RequiredCount;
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

    public bool UpdateProgress(List<ItemDefinition> modules, int requiredCount = 1)
    {
        var args = new Arguments
        {
            Modules = modules,
            RequiredCount = requiredCount
        };
        return UpdateProgress(in args);
    }

    protected override bool OnUpdateProgress(in Arguments args)
    {
        if(args.Modules.Count == 0)
            return true;

        var count = ModuleHelper.GetObjectCount(DorvoriaQuestContext.PlayerBinding.FacilityRuntime, args.Modules);
        if(count >= args.RequiredCount)
            return true;

        // Borrows the reusable scratch list for this call through a disposable scope.
        using var _ = m_tmpItems.Temporary();

        // Requests only the shortfall of the first listed module; e.g. RequiredCount 3 with 1
        // built requests 2.
        m_tmpItems.Add(new InventoryItem(args.Modules[0], args.RequiredCount - count));

        if(!m_taskProduce.UpdateProgress(m_tmpItems))
            return false;

        if(!m_taskTakeItems.UpdateProgress(m_tmpItems, null))
            return false;

        // When the module is for another player's target, points the player there instead of
        // requiring the tool to be equipped.
        if(DorvoriaQuestContext.PlayerBinding.IsForOthers(new InventoryItem(args.Modules[0], 1), out var othersTarget))
            Actions.Add(m_placeOthers, args.Modules[0], target: othersTarget);

        else
        {
            if(!m_taskEquip.UpdateProgress(true))
                return false;

            Actions.Add(m_placeAction, args.Modules[0]);
        }

        // Placing is not checked here; the task completes on a later call once the facility count
        // reaches RequiredCount.
        return false;
    }
}

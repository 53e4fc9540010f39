/*
 * Runs the produce task and then the take task on the same item list, stopping at the first one
 * not done. The step can be skipped once the group inventory alone covers the root arguments.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class TaskProduceAndTake : TaskScriptList<InventoryItem>, IQuestSkipCondition
{
    [NotNull, SerializeField] TaskProduce m_taskProduce;
    [NotNull, SerializeField] TaskTakeItems m_taskTake;

    bool IQuestSkipCondition.SkipCondition()
    {
        return GetRootArguments().CalculateProgress(DorvoriaQuestContext.PlayerBinding.GroupInventory).IsCompleted;
    }

    protected override bool OnUpdateProgress(in List<InventoryItem> args)
    {
        if (!m_taskProduce.UpdateProgress(args))
            return false;

        if (!m_taskTake.UpdateProgress(args))
            return false;

        return true;
    }
}

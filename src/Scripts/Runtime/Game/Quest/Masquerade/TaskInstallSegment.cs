/*
 * Runs a quest step that finishes once the player's facility train has at least the requested
 * number of wagons, given as the int argument. Each update checks the wagon count first, then
 * waits on two subtasks in order: producing and taking one segment item, then going underground.
 * Until both report done it returns false. After that it picks an install target and adds an
 * install action, either a shared one for other players or the player's own with module or core
 * wording. The skip condition applies the same wagon-count test to the root arguments.
 */
using System.Collections.Generic;
using Rock;
using Rock.Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class TaskInstallSegment : TaskScript<int>, IQuestSkipCondition
{
    [NotNull, SerializeField] private ItemDefinition m_segmentItem;
    [NotNull, SerializeField] private List<ItemDefinition> m_installThroughModules;
    [NotNull, SerializeField] private TaskGoUnderground m_taskGoUnderground;
    [NotNull, SerializeField] private TaskProduceAndTake m_taskProduce;

    [NotNull, SerializeField] private TaskDescription m_installSegmentAction;
    [NotNull, SerializeField] private TaskDescription m_installSegmentCoreAction;
    [NotNull, SerializeField] private TaskDescription m_installSegmentOthers;

    private const TrainState UndergroundTravel = TrainState.Underground | TrainState.Travel;

    bool IQuestSkipCondition.SkipCondition()
    {
        var train = DorvoriaQuestContext.PlayerBinding.Facility.TryGetComponentSafe<TrainWagons>();
        return train.WagonCount >= GetRootArguments();
    }

    protected override bool OnUpdateProgress(in int segmentCount)
    {
        var train = DorvoriaQuestContext.PlayerBinding.Facility.TryGetComponentSafe<TrainWagons>();
        if (train.WagonCount >= segmentCount) return true;
        if (!m_taskProduce.UpdateProgress(new InventoryItem(m_segmentItem, 1))) return false;
        if (!m_taskGoUnderground.UpdateProgress(TaskGoFlags.Finish)) return false;
        var drillship = DorvoriaQuestContext.PlayerBinding.Facility.TryGetComponentSafe<Train>();
        // The first wagon's identity is the fallback target, and it is null when the train has no
        // wagons.
        var drillshipSegment = drillship.Wagons.WagonCount == 0 ? null : drillship.Wagons[0].Identity;
        // A matching install module near the player takes priority. When none is found, the target
        // falls back to the drillship segment, and the core wording is chosen further down.
        var module = ModuleHelper.FindModule(DorvoriaQuestContext.PlayerBinding.Facility, m_installThroughModules, QuestBehaviour.Player.transform);
        NetworkIdentity target = module != null ? module.netIdentity : drillshipSegment;
        // When the segment item is meant for others, one action carries their group instead of a
        // per-player action.
        if (DorvoriaQuestContext.PlayerBinding.IsForOthers(new InventoryItem(m_segmentItem, 1), out var group))
        {
            Actions.Add(m_installSegmentOthers, m_segmentItem, Progress.False,
                m_installSegmentOthers.GetMarkerHudOnly(target), group);
        }
        else
        {
            var description = module != null ? m_installSegmentAction : m_installSegmentCoreAction;
            Actions.Add(description, m_segmentItem, Progress.False, description.GetMarkerHudOnly(target));
        }

        // This step never completes inside this branch. Completion is only seen by the wagon-count
        // check at the top on a later update, after the install has raised the count.
        return false;
    }
}

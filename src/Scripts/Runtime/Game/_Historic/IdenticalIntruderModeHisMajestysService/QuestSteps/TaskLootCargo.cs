/*
 * Runs a quest step where items are gathered from other trains' cargo and then placed. Per-item
 * progress is computed into the static buffer m_tmpProgress. Once the group and cargo hold
 * everything, control passes to the place-items subtask. Otherwise the player must be on the
 * surface. The step then finds the closest landing site whose foreign train carries a
 * still-missing item, runs the approach subtask toward it, and lists each item's progress.
 */
using System;
using System.Collections.Generic;
using Rock;
using UnityEngine;
using UnityEngine.Networking;

public class TaskLootCargo : TaskScript<TaskLootCargo.Arguments>, IQuestSkipCondition
{
    [Serializable]
    public struct Arguments
    {
        public List<InventoryItem> ItemsToLoot;
        public List<LandingSite> LandingSites;
    }

    [SerializeField] private float m_approachDistance = 50;

    [NotNull, SerializeField] private TaskDescription m_approach;
    [NotNull, SerializeField] private TaskDescription m_noTargetFound;
    [NotNull, SerializeField] private TaskDescription m_lootDrillship;
    [NotNull, SerializeField] private TaskDescription m_lootItem;
    [NotNull, SerializeField] private TaskPlaceItems m_taskPlaceItems;
    [NotNull, SerializeField] private TaskApproach m_taskApproach;

    bool IQuestSkipCondition.SkipCondition()
    {
        var playerBinding = DorvoriaQuestContext.PlayerBinding;
        return ItemHelper.CalculateProgress(GetRootArguments().ItemsToLoot, playerBinding.GroupAndCargo, ref m_tmpProgress);
    }

    /// <summary>
    /// A static buffer shared by all instances. Passing it by ref lets CalculateProgress replace
    /// the array.
    /// </summary>
    private static Progress[] m_tmpProgress = new Progress[4];

    protected override bool OnUpdateProgress(in Arguments args)
    {
        // This call fills m_tmpProgress in ItemsToLoot order, and the loops below index it the
        // same way.
        if (ItemHelper.CalculateProgress(args.ItemsToLoot, DorvoriaQuestContext.PlayerBinding.GroupAndCargo, ref m_tmpProgress)) return m_taskPlaceItems.UpdateProgress(args.ItemsToLoot);
        if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.PlayerOnSurface)) return false;

        var closest = new ClosestHelper<LandingSite>(QuestBehaviour.Player.transform.position);

        foreach (var landingSite in args.LandingSites)
        {
            // Sites without a train, and the player's own train, are never loot targets.
            if (landingSite.Train == null || landingSite.Train == DorvoriaQuestContext.PlayerBinding.Train) continue;
            if (!closest.CanInclude(landingSite)) continue;
            if (!landingSite.Train.TryGetComponentSafe(out Cargo cargo)) continue;
            for (var i = 0; i < args.ItemsToLoot.Count; i++)
            {
                // A site qualifies as soon as its cargo holds at least one item that is not yet
                // completed.
                if (m_tmpProgress[i].IsCompleted) continue;
                if (cargo.GetAmount(args.ItemsToLoot[i].Item, 1) <= 0) continue;
                closest.Include(landingSite);
                break;
            }
        }


        if (closest.Result == null)
        {
            Actions.Add(m_noTargetFound, Progress.False);
        }
        else
        {
            // The target is the first wagon's identity when the train has wagons, and otherwise
            // the train's own network identity.
            var target = closest.Result.Train.TryGetComponent(out TrainWagons wagons) && wagons.Wagons.Count > 0 ? wagons.Wagons[0].Identity : closest.Result.Train.netIdentity;
            // The logo resource is null when no DrillshipLogo is found on the wagons component.
            var resource = wagons.TryGetComponentSafe(out DrillshipLogo logo) ? logo.LogoResource : null;
            // The loot action is added only once the approach subtask reports the target reached
            // within m_approachDistance.
            if (m_taskApproach.UpdateProgress(target, m_approachDistance, m_approach, resource))
                Actions.Add(m_lootDrillship, resource, Progress.False, target);
        }

        // Per-item progress lines are shown on every update, whether or not a target was found.
        for (var i = 0; i < args.ItemsToLoot.Count; i++)
        {
            var item = args.ItemsToLoot[i];
            Actions.Add(m_lootItem, item.Item, m_tmpProgress[i]);
        }

        return false;
    }
}

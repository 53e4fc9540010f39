/*
 * Runs a quest step in which the player gathers a list of items by scrapping drillship wreckage.
 * Each update first measures the player's group and cargo against the required items. When that
 * check succeeds, the item-placing subtask decides completion. Otherwise the step targets the
 * nearest reachable wreck part still yielding a missing item, or else the nearest other drillship
 * whose wreckage would drop one, and emits travel, approach, destroy or mine actions for it. The
 * static progress array filled by that first check is read by every later search and action step,
 * so it must be computed first.
 */
using System.Collections.Generic;
using UnityEngine;
using Rock;
using UnityEngine.Networking;

public class TaskLootWreck : Task, IQuestSkipCondition
{
    [SerializeField] private List<InventoryItem> m_itemsToLoot;
    [SerializeField] private float m_approachDistance = 50;
    [SerializeField] private float m_maxWreckDistance = 100;
    [Tooltip("Distance penalty (in meters) for wrecks and enemy drillship underground or on other levels.")]
    [SerializeField] private float m_travelPenalty = 500;
    /// <summary>
    /// Every task here is updated against the targeted drillship on each pass, and all must report
    /// done before item actions are listed.
    /// </summary>
    [SerializeField, NotNull] private TaskScript<Train>[] m_destroyDrillshipTasks = EmptyArray<TaskScript<Train>>.Value;

    [NotNull, SerializeField] private TaskDescription m_approach;
    [NotNull, SerializeField] private TaskDescription m_mineDeposit;
    [NotNull, SerializeField] private TaskDescription m_destroyDrillship;
    [NotNull, SerializeField] private TaskDescription m_itemProgress;
    [NotNull, SerializeField] private TaskDescription m_noTarget;
    [NotNull, SerializeField] private TaskDescription m_drillshipExploding;
    [NotNull, SerializeField] private TaskApproach m_taskApproach;
    [NotNull, SerializeField] private TaskPlaceItems m_taskPlaceItems;
    [NotNull, SerializeField] private TaskTravelToCellNode m_taskTravelToNode;

    /// <summary>
    /// Shares the computation used by OnUpdateProgress and, as a side effect, refreshes the shared
    /// m_tmpProgress array.
    /// </summary>
    bool IQuestSkipCondition.SkipCondition()
    {
        var playerBinding = DorvoriaQuestContext.PlayerBinding;
        return ItemHelper.CalculateProgress(m_itemsToLoot, playerBinding.GroupAndCargo, ref m_tmpProgress);
    }

    /// <summary>
    /// Static scratch buffers shared by all instances; each m_tmpProgress index lines up with the
    /// same index in m_itemsToLoot.
    /// </summary>
    private static HashSet<LandingSite> m_tmpLandingSites = new HashSet<LandingSite>(16);
    /// <summary>
    /// Passed by ref to CalculateProgress, so the helper can replace this array.
    /// </summary>
    private static Progress[] m_tmpProgress = new Progress[4];

    protected override bool OnUpdateProgress()
    {
        if (ItemHelper.CalculateProgress(m_itemsToLoot, DorvoriaQuestContext.PlayerBinding.GroupAndCargo, ref m_tmpProgress))
        {
            return m_taskPlaceItems.UpdateProgress(m_itemsToLoot); 
        }
        // The using scope disposes the token on every return path, including the early returns
        // below.
        using var clearToken = m_tmpLandingSites.Temporary();
        QuestBehaviour.Quest.Quest.GetReachableLandingSites(m_tmpLandingSites);

        if (TryFindWreck(m_tmpLandingSites, m_itemsToLoot, m_tmpProgress, m_maxWreckDistance, m_travelPenalty, out var trash))
        {
            // Travel to the wreck's node is only required when the player has a drillship; an
            // unfinished trip ends the update before any item actions are added.
            if (QuestPlayerBinding.Current.Drillship != null && !m_taskTravelToNode.UpdateProgress(trash.LandingSite.Node)) return false;
            var scrappable = trash.Scrappable;
            // Passing the ore as the override gives that item's row the mine-deposit description,
            // while the other rows show plain progress.
            AddItemActions(scrappable.Ore, trash.netIdentity, m_mineDeposit, scrappable.Ore, scrappable.Ore); 
        }
        else if (TryFindDrillship(m_tmpLandingSites, m_itemsToLoot, m_travelPenalty, out var drillship, out var item))
        {
            if (IsExploding(drillship))
            {
                Actions.Add(m_drillshipExploding, Progress.False);
            }
            else
            {
                // The order matters: the drillship must be reached before the destroy tasks run,
                // and every module must be destroyed before the loot row is shown.
                if (!Approach(drillship)) return false;
                if (!DestroyDrillshipModules(drillship)) return false;
                AddItemActions(item, drillship.netIdentity, m_destroyDrillship, item, item);
            }
        }
        else
        {
            // Without any target, every required item still gets a plain progress row after the
            // no-target notice.
            Actions.Add(m_noTarget, Progress.False);
            AddItemActions();
        }

        // This is reached in every branch except the place-items one, so the step never finishes
        // while items are still missing.
        return false;
    }

    /// <summary>
    /// There is no short-circuit, so every task updates its own progress even after an earlier one
    /// reports unfinished.
    /// </summary>
    private bool DestroyDrillshipModules(Train drillship)
    {
        var allFinished = true;
        foreach (var task in m_destroyDrillshipTasks)
        {
            if (!task.UpdateProgress(drillship))
            {
                allFinished = false;
            }
        }

        return allFinished;
    }

    private bool Approach(Train drillship)
    {
        if (!m_taskTravelToNode.UpdateProgress(drillship.Location)) return false;
        // The logo resource is optional and stays null when the drillship has no DrillshipLogo
        // component.
        var resource = drillship.TryGetComponentSafe(out DrillshipLogo logo) ? logo.LogoResource : null;
        return m_taskApproach.UpdateProgress(drillship.netIdentity, m_approachDistance, m_approach, resource);
    }

    /// <summary>
    /// Each required item gets one action row. For example, with three items where the second
    /// equals itemOverride, rows 0 and 2 use m_itemProgress and row 1 uses the given description,
    /// arguments and target.
    /// </summary>
    private void AddItemActions(ItemDefinition itemOverride = null, NetworkIdentity target = null, TaskDescription description = null, TaskActionArgument arg0 = default(TaskActionArgument), TaskActionArgument arg1 = default(TaskActionArgument))
    {
        for (var i = 0; i < m_itemsToLoot.Count; i++)
        {
            var item = m_itemsToLoot[i];
            if (item.Item == itemOverride)
            {
                Actions.Add(description, arg0, arg1, m_tmpProgress[i], target);
            }
            else
            {
                Actions.Add(m_itemProgress, item.Item, m_tmpProgress[i]); 
            }
        }
    }

    /// <summary>
    /// Keeps the best candidate by the travel-penalised landing-site metric. Candidates are limited
    /// to parts at a reachable landing site within straight-line range, with at least half yield,
    /// whose ore is still missing.
    /// </summary>
    private static bool TryFindWreck(HashSetReader<LandingSite> landingSites, ListReader<InventoryItem> itemsToLoot, Progress[] itemProgress, float maxWreckDistance, float travelPenalty, out DrillshipTrashPart trash)
    {
        trash = null;
        var closest = new ClosestHelper<DrillshipTrashPart>(QuestBehaviour.Player.transform.position);
        var distanceMetric = new LandingSiteDistance(QuestBehaviour.Player.transform.position, QuestPlayerBinding.Current.Train, travelPenalty);
        // Starting at float.MaxValue lets the first valid candidate be accepted. Include then
        // lowers the bar, so later candidates must score better.
        closest.ResultMetric = float.MaxValue;
        foreach (var value in DrillshipTrashPart.Instances)
        {
            if (value.LandingSite == null) continue;
            if (!landingSites.Contains(value.LandingSite)) continue;
            // Compares squared lengths to avoid a square root; for example, 100 m becomes a limit
            // of 10000.
            if ((value.transform.position - QuestBehaviour.Player.transform.position).sqrMagnitude > maxWreckDistance * maxWreckDistance) continue;
            var scrappable = value.Scrappable;
            if (!closest.CanInclude(value, distanceMetric, out var score)) continue;
            if (scrappable.Yield < 0.5f) continue;
            if (!IsMissingItem(itemsToLoot, itemProgress, scrappable.Ore)) continue;
            trash = value;
            closest.Include(value, score);
        }

        return trash != null;
    }

    private bool IsExploding(Train drillship)
    {
        // A drillship counts as exploding when it has a location whose train is no longer this
        // drillship.
        return drillship.Location != null && drillship.Location.Train != drillship;
    }

    /// <summary>
    /// Mirrors TryFindWreck for live drillships, but skips the player's own. It reads the static
    /// m_tmpProgress directly rather than taking it as a parameter.
    /// </summary>
    private static bool TryFindDrillship(HashSetReader<LandingSite> landingSites, ListReader<InventoryItem> itemsToLoot, float travelPenalty, out Train drillship, out ItemDefinition item)
    {
        item = null;
        drillship = null;
        // When the player has no drillship this is null, so no train is skipped by the comparison
        // below.
        var playerDrillship = DorvoriaQuestContext.PlayerBinding.Drillship != null ? DorvoriaQuestContext.PlayerBinding.Drillship.gameObject : null;
        var closest = new ClosestHelper<TrainWagons>(QuestBehaviour.Player.transform.position);
        var distanceMetric = new LandingSiteDistance(QuestBehaviour.Player.transform.position, QuestPlayerBinding.Current.Train, travelPenalty);
        foreach (var wagons in TrainWagons.Instances)
        {
            var landingSite = wagons.Train.Location;
            if (wagons.Train.gameObject == playerDrillship) continue;
            if (!landingSites.Contains(landingSite)) continue;
            if (!closest.CanInclude(wagons, distanceMetric, out var score)) continue;
            if (!DrillshipSpawnsWreckItem(wagons.Train, itemsToLoot, m_tmpProgress, out var wreckItem)) continue;
            item = wreckItem;
            drillship = wagons.Train;
            closest.Include(wagons, score);
        }

        return drillship != null;
    }

    /// <summary>
    /// Scans each wagon's trash prefabs and then its drill trash indices, returning the first scrap
    /// item still missing. The reported item therefore depends on wagon and prefab order.
    /// </summary>
    private static bool DrillshipSpawnsWreckItem(Train train, ListReader<InventoryItem> m_itemsToLoot, Progress[] m_tmpProgress, out ItemDefinition wreckItem)
    {
        var trainWagons = train.GetComponent<TrainWagons>();
        for (var i = 0; i < trainWagons.WagonCount; i++)
        {
            var trash = trainWagons[i].Wagon.Trash;
            foreach (var prefab in trash.TrashParts)
            {
                if (prefab.TryGetComponentSafe(out DrillshipTrashPart part))
                {
                    wreckItem = part.GetScrapItem(trainWagons);
                    if (IsMissingItem(m_itemsToLoot, m_tmpProgress, wreckItem))
                    {
                        return true;
                    }
                }
            }

            var drillPrefabTrashes = train.Upgrades.Drill.DrillPrefabTrashes;
            foreach (var trashIndex in trash.DrillTrashIndices)
            {
                if (drillPrefabTrashes.At(trashIndex).TryGetComponentSafe(out DrillshipTrashPart part))
                {
                    wreckItem = part.GetScrapItem(trainWagons);
                    if (IsMissingItem(m_itemsToLoot, m_tmpProgress, wreckItem))
                    {
                        return true;
                    }
                }
            }
        }

        wreckItem = null;
        return false;
    }

    /// <summary>
    /// When an item appears in several entries, any one of them still incomplete makes it count as
    /// missing.
    /// </summary>
    private static bool IsMissingItem(ListReader<InventoryItem> requiredItems, Progress[] progress, ItemDefinition item)
    {
        for (var i = 0; i < requiredItems.Count; i++)
        {
            if (requiredItems[i].Item == item && !progress[i].IsCompleted) return true;
        }

        return false;
    }
}

/*
 * Guides the player to loot listed items from modules on other trains at landing sites. Once group
 * and cargo hold every item, it hands off to the place-items task. Otherwise it scans landing
 * sites on the quest's reachable nodes for the closest train, other than the player's drillship,
 * with a module that yields a still-missing item. Such a module is either an existing deposit to
 * mine or a module to destroy. It then runs travel and approach toward that target and adds one
 * progress action per listed item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class TaskRaidModules : Task, IQuestSkipCondition
{
    [SerializeField] List<InventoryItem> m_itemsToLoot;
    [SerializeField] float m_approachDistance = 50f;
    [NotNull, SerializeField] TaskDescription m_approach;
    [NotNull, SerializeField] TaskDescription m_mineDeposit;
    [NotNull, SerializeField] TaskDescription m_destroyModule;
    [NotNull, SerializeField] TaskDescription m_itemProgress;
    [NotNull, SerializeField] TaskDescription m_noTarget;
    [NotNull, SerializeField] TaskApproach m_taskApproach;
    [NotNull, SerializeField] TaskTravelToCellNode m_travelToNode;
    [NotNull, SerializeField] TaskPlaceItems m_taskPlaceItems;
    [SerializeField, Tooltip("Distance penalty (in meters) for wrecks and enemy drillship underground or on other levels.")] float m_travelPenalty = 500;

    /// <summary>
    /// Filled by CalculateProgress in step with m_itemsToLoot, so entry i is the progress of item
    /// i. It is shared by every instance and passed by ref.
    /// </summary>
    static Progress[] m_tmpProgress = new Progress[4];

    bool IQuestSkipCondition.SkipCondition()
    {
        return m_itemsToLoot.CalculateProgress(DorvoriaQuestContext.PlayerBinding.GroupAndCargo, ref m_tmpProgress);
    }

    protected override bool OnUpdateProgress()
    {
        // CalculateProgress also fills m_tmpProgress, which the search and the per-item actions
        // below rely on.
        if (m_itemsToLoot.CalculateProgress(DorvoriaQuestContext.PlayerBinding.GroupAndCargo, ref m_tmpProgress))
            return m_taskPlaceItems.UpdateProgress(m_itemsToLoot);

        // Measures distance from the player to a landing site, adding m_travelPenalty where the
        // tooltip's case applies.
        var closestDepositSite = new LandingSiteDistance(QuestBehaviour.Player.transform.position, QuestPlayerBinding.Current.Train, m_travelPenalty);
        var closest = new ClosestHelper<LandingSite>(QuestBehaviour.Player.transform.position);
        var depositNetIdentity = default(NetworkIdentity);
        var description = default(TaskDescription);
        var depositItem = default(ItemDefinition);
        var moduleItem = default(ItemDefinition);
        foreach (var node in QuestBehaviour.Quest.Quest.GetReachableNodes())
        {
            foreach (var site in node.LandingSites)
            {
                if (site.Train == null)
                    continue;

                // CanInclude drops sites that are not closer than the current best and gives the
                // distance used for Include.
                if (!closest.CanInclude(site, closestDepositSite, out var distance))
                    continue;

                // do not collect from player drillships
                if (site.Train.gameObject == DorvoriaQuestContext.PlayerBinding.Drillship.gameObject)
                    continue;

                foreach (var module in site.Train.Wagons.GetModules())
                {
                    // A live deposit with yield left that gives a missing item ends the module
                    // scan for this train. The destroy-module branch below does not break, so a
                    // later module on the same train can replace its choice.
                    if (module.TryGetComponentSafe<DestroyedModuleDeposit>(out var deposit) && deposit.Yield > 0 && IsMissingItem(m_itemsToLoot, m_tmpProgress, deposit.Ore))
                    {
                        depositNetIdentity = deposit.netIdentity;
                        depositItem = deposit.Ore;
                        description = m_mineDeposit;
                        moduleItem = deposit.Ore;
                        closest.Include(site, distance);
                        break;
                    }
                    else if (module.TryGetComponentSafe<GridModuleDeathDepositData>(out var data) && data.DepositItem != null && data.MaxYield >= 0.5f && IsMissingItem(m_itemsToLoot, m_tmpProgress, data.DepositItem))
                    {
                        depositNetIdentity = module.netIdentity;
                        depositItem = data.DepositItem;
                        description = m_destroyModule;
                        moduleItem = module.Item;
                        closest.Include(site, distance);
                    }
                }
            }
        }

        if (depositItem == null)
            Actions.Add(m_noTarget, Progress.False);
        else if (m_travelToNode.UpdateProgress(closest.Result) && !m_taskApproach.UpdateProgress(depositNetIdentity, m_approachDistance, m_approach))
            depositItem = null;

        // Each listed item gets exactly one action, and the item matching the target gets the
        // target's description and network identity.
        for (var i = 0; i < m_itemsToLoot.Count; i += 1)
        {
            var item = m_itemsToLoot[i];
            if (item.Item == depositItem)
                Actions.Add(description, depositItem, moduleItem, m_tmpProgress[i], depositNetIdentity);
            else
                Actions.Add(m_itemProgress, item.Item, m_tmpProgress[i]);
        }

        // This branch always reports not done; completion only comes through the early return
        // above.
        return false;
    }

    /// <summary>
    /// Returns true if any entry for the item is still incomplete, checking duplicate entries one
    /// by one. An item not in the list counts as not missing.
    /// </summary>
    static bool IsMissingItem(List<InventoryItem> requiredItems, Progress[] progress, ItemDefinition item)
    {
        for (var i = 0; i < requiredItems.Count; i += 1)
        {
            if (requiredItems[i].Item != item)
                continue;

            if (!progress[i].IsCompleted)
                return true;
        }

        return false;
    }
}

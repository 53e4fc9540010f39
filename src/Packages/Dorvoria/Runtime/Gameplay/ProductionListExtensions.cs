/*
 * Turns a production list into quest guidance actions for the local player, one production step at
 * a time. Produce walks the list newest entry first. It asks for finished items to be collected
 * and works out the inputs still needed for each unfinished recipe. Those inputs go to the station
 * path, for producers that pull from the facility's online cargo, or otherwise to the worktable
 * path. Each path checks a fixed chain of conditions, adds an action for the first one that is
 * unmet and returns false, which stops Produce at that item. Static scratch lists are shared by
 * all calls to avoid allocating per call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static CollectionExtensions;

public static class ProductionListExtensions
{
    public static bool Produce(this in ProductionList toProduce, QuestActionsInfo actions, in ProductionConfiguration config, List<InventoryItem> guaranteedPickedUp = null)
    {
        // Borrows the shared scratch lists for this call. The pickup ignore list persists across
        // loop iterations, so items flagged for collection stay excluded from later input
        // requests.
        using var _ = Temporary(m_tmpInputs);
        using var __ = Temporary(m_tmpIgnorePickup);
        var isComplete = true;
        foreach (var recipeItem in toProduce.ItemsReversed)
        {
            if (recipeItem.Recipe == null)
            {
                // Has no production method. Requires manual extraction or preset items and amounts on floor.
                continue;
            }

            if (recipeItem.CompletedItemAmount >= recipeItem.TotalCount)
            {
                // Take produced items
                if (ItemNeedsPickup(recipeItem.Item, recipeItem.TotalCount, recipeItem.CargoAndInventoryCount, out var count, out var closestLocation))
                {
                    actions.Add(config.TakeProducedItem, recipeItem.Item, Progress.Discrete(count, recipeItem.TotalCount), closestLocation.netIdentity);
                    // Recording the item lets later recipes drop it from their inputs, since it
                    // still has to be collected first.
                    m_tmpIgnorePickup.Add(new InventoryItem(recipeItem.Item, 0));
                }
                continue;
            }

            m_tmpInputs.Clear();
            // Counts the runs still needed, rounded up. For example, 5 missing items with an
            // output of 2 per run need 3 runs, so an input of 4 per run becomes 12.
            var missingRecipeStackCount = MathUtil.DivByCeil(recipeItem.MissingItemAmount, recipeItem.Recipe.Output.Amount);
            foreach (var input in recipeItem.Recipe.Inputs)
            {
                m_tmpInputs.Add(new InventoryItem(input.Item, input.Amount * missingRecipeStackCount));
            }

            var availableItemsProgress = ItemHelper.CalculateProgress(m_tmpInputs, DorvoriaQuestContext.PlayerBinding.GroupAndCargo);
            if (availableItemsProgress.IsCompleted == false)
            {
                // An item whose inputs the group and cargo cannot fully cover is skipped, and
                // isComplete is left unchanged.
                continue;
            }

            // Reaching this point means the item can be worked on now, so the list is not
            // complete.
            isComplete = false;
            if (guaranteedPickedUp is not null)
            {
                RemoveIgnored(m_tmpInputs, guaranteedPickedUp);
            }
            // True when any input matched an item still awaiting collection; both paths then stop
            // at their take or place step.
            var containsItemsForPickup = RemoveIgnored(m_tmpInputs, m_tmpIgnorePickup) > 0;
            var info = recipeItem.ProducerInfo;
            if (info.PullsItemsFrom(DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo))
            {
                // Turn on station and wait for items
                if (ProduceStation(config, actions, recipeItem, m_tmpInputs, containsItemsForPickup) == false)
                {
                    return false;
                }
            }
            else
            {
                // Take items and produce on station
                if (ProduceWorktable(config, actions, recipeItem, m_tmpInputs, containsItemsForPickup) == false)
                {
                    return false;
                }
            }
        }

        // True only if no entry reached the production branch, meaning every entry was finished,
        // had no recipe or was short of inputs.
        return isComplete;
    }

    private static bool ProduceStation(in ProductionConfiguration config, QuestActionsInfo actions, in ItemToProduce recipeItem, List<InventoryItem> tmpInputs, bool itemsMissing)
    {
        var cargo = DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo;
        var output = recipeItem.Recipe.Output;
        var producer = recipeItem.ProducerInfo.Producer;
        var producerIdentity = producer != null ? producer.netIdentity : null;

        // Gates run in this order, each returning false at the first unmet one: facility powered,
        // modules deployed, inputs placed in online cargo, room for one output stack, station
        // running.
        if (DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.FacilityOperationalWithEnergy) == false)
        {
            return false;
        }
        if (DeployModules(config.TaskDeploy, recipeItem.ProducerInfo) == false)
        {
            return false;
        }
        if (config.TaskPlaceOnline.UpdateProgress(tmpInputs) == false || itemsMissing)
        {
            return false;
        }
        var space = cargo.GetSpace(output.Item, output.Stats, output.Amount);
        // Room is checked for a single run's output. When there is not enough, the player is
        // pointed at the online cargo inventory closest to them.
        if (space < output.Amount)
        {
            var emptySpace = FindClosestOnlineCargo(cargo, DorvoriaQuestContext.PlayerBinding.Player.transform.position);
            actions.Add(config.MakeSpaceInOnlineCargo, output.Item, Progress.False, emptySpace.TryGetComponentSafe<NetworkIdentity>());
            return false;
        }

        ItemDefinition producerModuleItem = producer.TryGetComponent<ItemObject>(out var producerItemObject) ? producerItemObject.Item : null;
        if (producer.IsRunning == false)
        {
            actions.Add(config.TurnStationOn, output.Item, producerModuleItem, output.Item.Category, Progress.False, producerIdentity);
            return false;
        }
        else
        {
            // Only a running station reports the entry's progress and lets Produce continue to the
            // next item.
            actions.Add(config.ProduceAction, output.Item, producerModuleItem, output.Item.Category, recipeItem.Progress, producerIdentity);
        }
        return true;
    }

    private static bool ProduceWorktable(in ProductionConfiguration config, QuestActionsInfo actions, in ItemToProduce recipeItem, List<InventoryItem> tmpInputs, bool itemsMissing)
    {
        if (config.TaskTakeItems.UpdateProgress(tmpInputs) == false || itemsMissing)
        {
            return false;
        }

        var output = recipeItem.Recipe.Output;
        var producer = recipeItem.ProducerInfo.Producer;
        ItemDefinition producerModuleItem = producer.TryGetComponent<ItemObject>(out var producerItemObject) ? producerItemObject.Item : null;
        var producerIdentity = producer != null ? producer.netIdentity : null;

        // The scratch list holds the inputs for a single run, not scaled by the missing run count.
        using var _ = Temporary(m_tmpOnlineWorktable);
        foreach (var input in recipeItem.Recipe.Inputs)
        {
            m_tmpOnlineWorktable.Add(input);
        }
        // Fewer items in production than missing means another run has to be supplied; otherwise
        // the station only needs to be running.
        if (recipeItem.InProductionCount < recipeItem.MissingItemAmount)
        {
            // We have nothing in-flight, check whether the player has enough to supply the run. If so,
            // don't wait until the barge arrives, just take them and produce on worktable.
            var playerItems = ItemHelper.CalculateProgress(m_tmpOnlineWorktable, DorvoriaQuestContext.PlayerBinding.Inventory);
            if (playerItems.IsCompleted)
            {
                if (producer.IsRunning == false)
                {
                    actions.Add(config.TurnStationOn, output.Item, producerModuleItem, output.Item.Category, Progress.False, producerIdentity);
                    return false;
                }
                actions.Add(config.ProduceAction, output.Item, producerModuleItem, output.Item.Category, recipeItem.Progress, producerIdentity);
            }
            else if (DorvoriaQuestContext.PlayerBinding.TryFindPlayersWith(m_tmpOnlineWorktable, out var players))
            {
                // Names other connected players who carry a full run's inputs, nearest first, up
                // to three.
                actions.Add(config.ProduceOthers, output.Item, producerModuleItem, output.Item.Category, recipeItem.Progress, producerIdentity, players);
            }
            else
            {
                var sharedItems = ItemHelper.CalculateProgress(m_tmpOnlineWorktable, DorvoriaQuestContext.PlayerBinding.Inventory, DorvoriaQuestContext.PlayerBinding.FacilityCargo);
                if (sharedItems.IsCompleted)
                {
                    // The player's inventory plus the facility cargo can cover a run. The
                    // take-items task is therefore updated against the player inventory for one
                    // run's inputs, and an unfinished task stops here.
                    if (config.TaskTakeItems.UpdateProgress(m_tmpOnlineWorktable, DorvoriaQuestContext.PlayerBinding.Inventory) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    // No source covers a run, so the action names the first three recipe inputs to
                    // be shared.
                    actions.Add(config.ProduceShareItems, output.Item, m_tmpOnlineWorktable.At(0).Item, m_tmpOnlineWorktable.At(1).Item, m_tmpOnlineWorktable.At(2).Item, recipeItem.Progress, producerIdentity);

                }
            }
        }
        else
        {
            if (producer.IsRunning == false)
            {
                actions.Add(config.TurnStationOn, output.Item, producerModuleItem, output.Item.Category, Progress.False, producerIdentity);
                return false;
            }
            actions.Add(config.ProduceAction, output.Item, producerModuleItem, output.Item.Category, recipeItem.Progress, producerIdentity);
        }

        return true;
    }

    private static bool DeployModules(TaskDeployAny taskDeploy, ProducerInfo info)
    {
        // Modules are requested only when the producer cannot yet make the recipe. The request
        // lists every production module item whose categories match the recipe.
        if (info.Producer.IsProducible(info.Recipe) == false)
        {
            using var _ = Temporary(m_tmpModules);
            foreach (var module in RuntimeAssetCache<GameResources>.Instance.ProductionModules)
            {
                if (info.Recipe.HasCategory(module.Categories) == false)
                {
                    continue;
                }
                m_tmpModules.Add(module.ItemObject.Item);
            }
            if (taskDeploy.UpdateProgress(m_tmpModules) == false)
            {
                return false;
            }
        }
        return true;
    }

    private static bool ItemNeedsPickup(ItemDefinition item, int totalCount, int inventoryCount, out int availableCount, out Producer closestLocation)
    {
        var closestSqrDist = float.MaxValue;
        Producer foundByClosest = null;

        var producers = DorvoriaQuestContext.PlayerBinding.FacilityProduction.Producers;
        var availableForPickup = 0;

        foreach (var producer in producers)
        {
            if (producer.UsesInternalStorage == false)
            {
                continue;
            }
            if (producer.StoredItemCount <= 0)
            {
                continue;
            }
            if (producer.ActiveRecipe == null)
            {
                continue;
            }
            if (producer.ActiveRecipe.Output.Item != item)
            {
                continue;
            }

            // Sums stored counts over every producer with internal storage whose active recipe
            // outputs this item. It also tracks the producer nearest the player by squared
            // distance.
            availableForPickup += producer.StoredItemCount;
            var sqrDist = (producer.transform.position - DorvoriaQuestContext.PlayerBinding.Player.transform.position).sqrMagnitude;
            if (foundByClosest == null || sqrDist < closestSqrDist)
            {
                foundByClosest = producer;
                closestSqrDist = sqrDist;
            }
        }

        // For example, totalCount 10, inventoryCount 10 and 4 stored give 6, which is below 10, so
        // pickup is reported with progress 6 of 10.
        availableCount = inventoryCount - availableForPickup;
        if (foundByClosest != null && availableCount < totalCount)
        {
            closestLocation = foundByClosest;
            return true;
        }

        closestLocation = null;
        return false;
    }

    private static int RemoveIgnored(List<InventoryItem> inputs, List<InventoryItem> ignoredItems)
    {
        var count = inputs.Count;
        // Walks backwards so that removals do not shift indices not yet visited. Matches compare
        // the item only, ignoring stats and amount. The return value is the number of inputs
        // removed.
        for (int i = inputs.Count - 1; i >= 0; i--)
        {
            foreach (var ignoredItem in ignoredItems)
            {
                if (inputs[i].Item != ignoredItem.Item)
                {
                    continue;
                }

                inputs.RemoveAt(i);
                break;
            }
        }

        return count - inputs.Count;
    }

    private static InventoryBase FindClosestOnlineCargo(OnlineCargo online, Vector3 closestToPoint)
    {
        // Uses ClosestHelper to pick the online cargo inventory closest to the given point;
        // entries that are not InventoryBase are passed in as null.
        var finder = new ClosestHelper<InventoryBase>(closestToPoint);
        foreach (var inventory in online.Inventories)
        {
            finder.Include(inventory as InventoryBase);
        }

        return finder.Result;
    }

    /// <summary>
    /// Shared scratch buffers; each method that fills one scopes it with Temporary.
    /// </summary>
    private static List<ItemDefinition> m_tmpModules = new(16);
    private static List<InventoryItem> m_tmpOnlineWorktable = new(16);
    private static List<InventoryItem> m_tmpInputs = new(16);
    private static List<InventoryItem> m_tmpIgnorePickup = new(16);
}

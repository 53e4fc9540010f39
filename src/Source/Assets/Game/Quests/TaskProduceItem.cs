/*
 * Runs a quest step that asks the player to hold an amount of an item, producing it in the
 * facility when it isn't already on hand. Each progress update walks the prerequisites in order:
 * enough stock finishes the task; otherwise the player gathers missing inputs, deploys a
 * production module able to run the recipe, places inputs online, powers the facility, turns a
 * station on and then waits on production. The update stops at the first unmet stage and returns
 * false. HasAllInputs credits what current stock could already make, and FindStation picks the
 * station nearest the player.
 */
using System;
using System.Collections.Generic;
using Rock;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class TaskProduceItem : TaskScript<InventoryItem>, IQuestSkipCondition
{
    /// <summary>
    /// HasAllInputs counts only recipes in one of these categories when crediting stock that could
    /// become output.
    /// </summary>
    [NotNull, SerializeField] RecipeCategory[] m_manufactureCategories = EmptyArray<RecipeCategory>.Value;
    [NotNull, SerializeField] Property m_requirementGroup;
    [NotNull, SerializeField] TaskDescription m_turnStationOn;
    [NotNull, SerializeField] TaskDescription m_produceAction;
    [NotNull, SerializeField] TaskDescription m_obtainItemsAction;
    [NotNull, SerializeField] TaskPlaceItems m_taskPlaceOnline;
    [NotNull, SerializeField] TaskFindItems m_taskFind;
    [NotNull, SerializeField] TaskDeployAny m_taskDeployAny;
    /// <summary>
    /// When its item is set, the gathering step asks for this item, scaled by the requested amount,
    /// instead of the item itself and the inputs of its recipes.
    /// </summary>
    [SerializeField, Tooltip("Item to obtain for one produced output item")] InventoryItem m_obtainItem;

    /// <summary>
    /// Static buffers shared by every call and instance; each use sits inside a Temporary() scope
    /// where it is filled and consumed.
    /// </summary>
    static List<InventoryItem> m_tmpInputs = new List<InventoryItem>(8);
    static List<ItemDefinition> m_tmpModules = new List<ItemDefinition>(8);

    /// <summary>
    /// The quest can skip this step when the root arguments' amount is already held in the player's
    /// group and cargo.
    /// </summary>
    bool IQuestSkipCondition.SkipCondition()
    {
        var rootArgs = GetRootArguments();
        var availableAmount = ItemHelper.GetAvailableAmount(rootArgs, DorvoriaQuestContext.PlayerBinding.GroupAndCargo);
        return availableAmount >= rootArgs.Amount;
    }

    protected override bool OnUpdateProgress(in InventoryItem item)
    {
        var availableAmount = ItemHelper.GetAvailableAmount(item, DorvoriaQuestContext.PlayerBinding.GroupAndCargo);
        if (availableAmount >= item.Amount)
            return true;

        if (!QuestRequirements.CheckRequirements(m_requirementGroup, DorvoriaQuestContext.PlayerBinding))
            return false;

        // Only producers with loaded inputs whose active recipe outputs the wanted item count.
        // outputCount sums their pending output, and the producer with the highest progress sets
        // the shown amount.
        var outputCount = 0;
        var maxProgress = 0f;
        var progressAmount = (float)availableAmount;
        Recipe producingRecipe = null;
        foreach (var producer in DorvoriaQuestContext.PlayerBinding.FacilityProduction.Producers)
        {
            if (!producer.InputsLoaded || producer.ActiveRecipe.Output.Item != item.Item)
                continue;

            // Use producer with individual progress
            if (producer.Progress > maxProgress)
            {
                maxProgress = producer.Progress;
                // Example: need 10, have 4, a producer outputs 3 at progress 0.5, so 4+3 < 10
                // gives 4 + 3*0.5 = 5.5. If it output 8 instead, the target caps it at 4 + 6*0.5 =
                // 7.
                if (availableAmount + producer.ActiveRecipe.Output.Amount >= item.Amount)
                    progressAmount = availableAmount + (item.Amount - availableAmount) * maxProgress;
                else
                    progressAmount = availableAmount + producer.ActiveRecipe.Output.Amount * maxProgress;
            }

            // The last matching producer's recipe is kept; it serves as a recipe the facility is
            // already running.
            producingRecipe = producer.ActiveRecipe;
            outputCount += producer.ActiveRecipe.Output.Amount;
        }

        Recipe nextRecipe = null;
        // Amount still needed after stock and in-flight output. HasAllInputs lowers it by what
        // current inputs could make, so the rest is what must be gathered.
        var count = item.Amount - availableAmount - outputCount;
        if (count > 0 && !HasAllInputs(item.Item, ref count, out nextRecipe))
        {
            if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.PlayerOnSurface))
                return false;

            if (m_obtainItem.Item != null)
            {
                // Progress counts obtain items already held against that amount plus the count
                // still missing.
                var obtainedCount = m_obtainItem.Item ? ItemHelper.GetAvailableAmount(new InventoryItem(m_obtainItem.Item, item.Amount * m_obtainItem.Amount), DorvoriaQuestContext.PlayerBinding.GroupAndCargo) : 0;
                Actions.Add(m_obtainItemsAction, m_obtainItem.Item, Progress.Discrete(obtainedCount, obtainedCount + count));
            }
            else
            {
                Actions.Add(m_obtainItemsAction, item.Item, Progress.Discrete(item.Amount - count, item.Amount));
                if (RuntimeAssetCache<GameResources>.Instance.RecipesByOutput.TryGetValue(item.Item, out var recipes))
                {
                    using (m_tmpInputs.Temporary())
                    {
                        foreach (var recipe in recipes)
                        {
                            // Runs needed for the remainder, rounded up: 5 missing with output 2
                            // gives 3 runs, so an input of 4 per run adds 12. Inputs of every
                            // recipe for the item are summed into one list.
                            var producerCount = MathUtil.DivByCeil(item.Amount - availableAmount - outputCount, recipe.Output.Amount);
                            foreach (var input in recipe.Inputs)
                            {
                                var requiredInput = input;
                                requiredInput.Amount = input.Amount * producerCount;
                                m_tmpInputs.AddAmount(requiredInput);
                            }
                        }

                        m_taskFind.UpdateProgress(m_tmpInputs);
                    }
                }
            }

            return false;
        }

        using (m_tmpModules.Temporary())
        {
            // Here either running producers cover the remainder, so producingRecipe is set, or
            // HasAllInputs picked nextRecipe.
            var requiredRecipe = producingRecipe ?? nextRecipe;
            // Recipes outside the facility's default categories need a production module; the
            // deploy sub-task accepts any module whose categories fit.
            if (!requiredRecipe.HasCategory(DorvoriaQuestContext.PlayerBinding.FacilityProduction.DefaultCategories))
            {
                foreach (var producer in RuntimeAssetCache<GameResources>.Instance.ProductionModules)
                {
                    if (!requiredRecipe.HasCategory(producer.Categories))
                        continue;

                    m_tmpModules.Add(producer.GetComponent<GridModule>().Item);
                }

                if (!m_taskDeployAny.UpdateProgress(m_tmpModules))
                    return false;
            }
        }

        // With no producer already running the recipe, one run's inputs must be placed online
        // before production can start.
        if (producingRecipe == null)
        {
            using (m_tmpInputs.Temporary())
            {
                foreach (var requiredInput in nextRecipe.Inputs)
                    m_tmpInputs.Add(new InventoryItem(requiredInput.Item, requiredInput.Amount));

                if (!m_taskPlaceOnline.UpdateProgress(m_tmpInputs))
                    return false;
            }
        }

        if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.FacilityOperationalWithEnergy))
            return false;

        // Nearest station to the player that supports the recipe; the produce action below allows
        // it to be absent.
        var station = FindStation(producingRecipe ?? nextRecipe);
        if (station.TryGetComponentSafe<Producer>(out var stationProducer))
        {
            if (stationProducer.IsRunning == false)
            {
                Actions.Add(m_turnStationOn, item.Item, station.Item, item.Item.Category, Progress.False, station.netIdentity);
                return false;
            }
        }

        var progress = Progress.Discrete(progressAmount, item.Amount);
        Actions.Add(m_produceAction, item.Item, station != null ? station.Item : null, item.Item.Category, progress, station != null ? station.netIdentity : null);

        // Completion comes only from the stock check at the top, so a running production still
        // reports false.
        return false;
    }

    /// <summary>
    /// Lowers missingCount by the output current stock could make, recipe by recipe in cached
    /// order, and reports whether nothing is missing. nextRecipe is the first recipe that can run
    /// at least once.
    /// </summary>
    bool HasAllInputs(ItemDefinition item, ref int missingCount, out Recipe nextRecipe)
    {
        nextRecipe = null;

        if (RuntimeAssetCache<GameResources>.Instance.RecipesByOutput.TryGetValue(item, out var recipes))
        {
            foreach (var recipe in recipes)
            {
                if (!recipe.HasCategory(m_manufactureCategories))
                    continue;

                var maxCount = int.MaxValue;
                foreach (var input in recipe.Inputs)
                {
                    var currentRawCount = ItemHelper.GetAvailableAmount(new InventoryItem(input.Item, int.MaxValue), DorvoriaQuestContext.PlayerBinding.GroupAndCargo);
                    // Runs this input allows, rounded down; the recipe's run count is the minimum
                    // over its inputs, e.g. 7 on hand at 3 per run gives 2.
                    var currentCount = currentRawCount / input.Amount;
                    maxCount = Math.Min(maxCount, currentCount);
                }

                if (maxCount > 0 && nextRecipe == null)
                    nextRecipe = recipe;

                // With output 2 and 2 runs, a missing count of 5 drops to 1 and the next recipe is
                // tried.
                missingCount -= recipe.Output.Amount * maxCount;
                if (missingCount <= 0)
                    return true;
            }
        }

        return missingCount <= 0;
    }

    /// <summary>
    /// Among the facility's producers whose categories support the recipe, returns the GridModule
    /// closest to the player's position.
    /// </summary>
    GridModule FindStation(Recipe recipe)
    {
        var closest = new ClosestHelper<GridModule>(QuestBehaviour.Player.transform.position);

        foreach (var producer in DorvoriaQuestContext.PlayerBinding.FacilityProduction.Producers)
        {
            if (!recipe.HasCategory(producer.Categories))
                continue;

            if (producer.TryGetComponentSafe<GridModule>(out var station))
                closest.Include(station);
        }

        return closest.Result;
    }
}

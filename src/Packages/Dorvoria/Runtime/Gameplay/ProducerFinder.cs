/*
 * Picks which producer should make a requested item, and which recipe it should use, or picks the
 * best producer for one given recipe. The item search first collects the item's recipes whose
 * inputs the given inventories already cover. It then asks each producer in turn for its best
 * recipe. One best RecipeOrder is carried across all producers, so a producer replaces the current
 * pick only when it beats every earlier one. A queueable recipe that the inventories already cover
 * ends the search at once. A candidate must share one of the data's manufacture categories with
 * the producer and be queueable there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static CollectionExtensions;

public static class ProducerFinderDataExtensions
{
    public static bool TryFindBestProducerAndRecipe(this in ProducerFinderData data, ItemDefinition item, HashSetReader<Producer> producers, ReadOnlySpan<InventoryBase> inventories, Vector3 searchPosition, out ProducerInfo info)
    {
        info = default;
        // No recipe outputs this item, so there is nothing to produce and info stays default.
        if (!RuntimeAssetCache<GameResources>.Instance.RecipesByOutput.TryGetValue(item, out Recipe[] recipes))
        {
            return false;
        }

        using var _ = Temporary(m_tmpRecipesInInventory);
        // Fills the static list with recipes the inventories can supply now; TryFindRecipe reads
        // it again for every producer.
        data.FindAvailableInInventory(recipes, inventories, m_tmpRecipesInInventory);

        // Passed by ref through every TryFindRecipe call, so a later producer must beat the best
        // order found by earlier ones.
        var bestRecipeOrder = RecipeOrder.MaxValue;
        foreach (var producer in producers)
        {
            Recipe foundRecipe = null;
            if (data.TryFindRecipe(producer, recipes, m_tmpRecipesInInventory, searchPosition, ref bestRecipeOrder, out foundRecipe, out bool inInventory))
            {
                info.IsPrimary = true;
                info.Producer = producer;
                info.Recipe = foundRecipe;
                // An inventory-backed recipe wins outright, without comparing orders, and the
                // first producer offering one ends the loop.
                if (inInventory)
                {
                    break;
                }
            }
        }

        return info.Recipe != null;
    }

    public static bool TryFindBestProducer(this in ProducerFinderData data, Recipe recipe, HashSetReader<Producer> producers, Vector3 searchPosition, out ProducerInfo info)
    {
        info = default;

        var bestRecipeOrder = RecipeOrder.MaxValue;
        foreach (var producer in producers)
        {
            if (data.TryEvaluateRecipe(producer, recipe, searchPosition, out var recipeOrder) == false)
            {
                continue;
            }
            // A smaller order is better; on a tie the producer met first is kept.
            if (recipeOrder >= bestRecipeOrder)
            {
                continue;
            }
            if (producer.IsQueueable(recipe) == false)
            {
                continue;
            }
            bestRecipeOrder = recipeOrder;
            info.IsPrimary = true;
            info.Producer = producer;
            info.Recipe = recipe;
        }

        return info.Producer != null;
    }

    private static void FindAvailableInInventory(this in ProducerFinderData data, ArrayReader<Recipe> recipes, ReadOnlySpan<InventoryBase> inventories, List<Recipe> inInventory)
    {
        foreach (var recipe in recipes)
        {
            if (data.InputsAvailableInInventory(recipe, inventories) == false)
            {
                continue;
            }

            inInventory.Add(recipe);
        }
    }

    private static bool InputsAvailableInInventory(this in ProducerFinderData data, Recipe recipe, ReadOnlySpan<InventoryBase> inventories)
    {
        var hasInputs = false;
        // Only recipes listed in InventoryCheckedRecipes are checked against the inventories; any
        // other recipe counts as unavailable without looking at them.
        foreach (var item in data.InventoryCheckedRecipes)
        {
            if (item != recipe)
            {
                continue;
            }

            hasInputs = true;
            break;
        }

        if (hasInputs == false)
        {
            return false;
        }
        var progress = ItemHelper.CalculateProgress(recipe.Inputs, inventories, false);
        // Available only when the inventories cover all of the recipe's inputs.
        return progress.IsCompleted;
    }

    private static bool TryFindRecipe(this in ProducerFinderData data, Producer producer, ArrayReader<Recipe> recipes, List<Recipe> recipesInInventory, Vector3 searchPosition, ref RecipeOrder bestRecipeOrder, out Recipe foundRecipe, out bool inInventory)
    {
        foundRecipe = null;
        inInventory = false;
        foreach (var recipe in recipes)
        {
            if (data.TryEvaluateRecipe(producer, recipe, searchPosition, out var recipeOrder) == false)
            {
                continue;
            }
            // Checked before the order comparison, so a queueable recipe the inventory covers is
            // returned even when its order is worse than the best so far.
            if (recipesInInventory.Contains(recipe) && producer.IsQueueable(recipe))
            {
                inInventory = true;
                foundRecipe = recipe;
                return true;
            }
            // foundRecipe is set only when a recipe beats bestRecipeOrder, which earlier producers
            // may already have lowered. A false result therefore means this producer offers
            // nothing better, not that it has no matching recipe.
            if (recipeOrder >= bestRecipeOrder)
            {
                continue;
            }
            if (producer.IsQueueable(recipe) == false)
            {
                continue;
            }
            bestRecipeOrder = recipeOrder;
            foundRecipe = recipe;
        }
        return foundRecipe != null;
    }

    private static bool TryEvaluateRecipe(this in ProducerFinderData data, Producer producer, Recipe recipe, Vector3 searchPosition, out RecipeOrder order)
    {
        order = default;

        if (data.TryGetGategory(producer, recipe, out var categoryIndex) == false)
        {
            return false;
        }
        order.Prefered = data.PreferedRecipes.Contains(recipe);
        order.Category = categoryIndex;
        order.DefinitionOrder = recipe.Order;
        order.IsRunning = producer.IsRunning;
        // Squared distance ranks producers the same way true distance would, without taking a
        // square root.
        order.DistSq = (producer.transform.position - searchPosition).sqrMagnitude;
        return true;
    }

    private static bool TryGetGategory(this in ProducerFinderData data, Producer producer, Recipe recipe, out int categoryIndex)
    {
        // The result is the position in ManufactureCategories of the first category that both
        // producer and recipe carry. For example, with categories A, B, C, a producer with B and C
        // and a recipe with C give index 2.
        categoryIndex = 0;
        while (categoryIndex < data.ManufactureCategories.Length)
        {
            var category = data.ManufactureCategories[categoryIndex];
            if (producer.Categories.Contains(category) && recipe.Categories.Contains(category))
            {
                return true;
            }
            categoryIndex++;
        }
        return false;
    }

    /// <summary>
    /// One static list reused by every item search instead of a new list per call.
    /// </summary>
    private static List<Recipe> m_tmpRecipesInInventory = new(16);
}

/*
 * Tracks one item's demand against stock and production. CreateNew counts the available units in
 * cargo and inventories. It then scans producers whose loaded recipe yields the item, recording
 * committed output, partial progress and the first matching producer. ItemBalance combines these
 * counts, SubtractItems lowers it, and CountToProduce and the progress figures are derived from
 * it. CreateNew leaves TotalCount at zero, so the completion values depend on the caller setting
 * it.
 */
using UnityEngine;

public struct ItemToProduce
{
    public ItemDefinition Item;
    public Recipe RequiredRecipe;
    public int TotalCount;
    public int ItemBalance;
    public int CargoCount;
    public int InventoryCount;
    public int InProductionCount;
    public float PartiallyProducedCount;
    public float MaxProgress;
    public ProducerInfo ProducerInfo;

    public Recipe Recipe => ProducerInfo.Recipe;
    public Producer Producer => ProducerInfo.Producer;
    public int CargoAndInventoryCount => CargoCount + InventoryCount;
    /// <summary>
    /// Missing units plus units already loaded in producers; for example, a balance of -3 with 4 in
    /// production gives 7.
    /// </summary>
    public int CountToProduce => Mathf.Max(0, -ItemBalance + InProductionCount);
    public int AvailableItemAmount => Mathf.Max(0, ItemBalance);
    public int MissingItemAmount => Mathf.Max(0, -ItemBalance);
    public Progress Progress => Progress.Discrete(CompletedItemAmount, TotalCount);

    public float CompletedItemAmount
    {
        get
        {
            int countToProduce = CountToProduce;
            float completedAmount = TotalCount - CountToProduce;
            // Partial progress is capped so it never fills a whole item. With TotalCount 10,
            // CountToProduce 1, partial 1.5 and MaxProgress 1, the result is 9 + 0.9999; with
            // partial 0.5 it is 9.5.
            if (PartiallyProducedCount > countToProduce)
            {
                completedAmount += countToProduce * Mathf.Clamp(MaxProgress, 0.0f, 0.9999f);
            }
            else
            {
                completedAmount += PartiallyProducedCount;
            }

            return completedAmount;
        }
    }

    public static ItemToProduce CreateNew(ItemDefinition item, InventoryBase cargo, InventoryBase inventories, HashSetReader<Producer> producers, Recipe requiredRecipe = null)
    {
        var result = new ItemToProduce();
        result.Item = item;
        result.RequiredRecipe = requiredRecipe;
        result.TotalCount = 0;
        result.ItemBalance = 0;
        result.CargoCount = 0;
        result.InventoryCount = 0;
        result.InProductionCount = 0;
        result.PartiallyProducedCount = 0.0f;
        result.MaxProgress = 0.0f;
        result.ProducerInfo = new ProducerInfo();

        // Requesting int.MaxValue asks for every available unit; a null source counts as zero.
        result.CargoCount = cargo == null ? 0 : ItemHelper.GetAvailableAmount(new InventoryItem(item, int.MaxValue), cargo);
        result.InventoryCount = inventories == null ? 0 : ItemHelper.GetAvailableAmount(new InventoryItem(item, int.MaxValue), inventories);

        // Must run before the balance line, which adds InProductionCount.
        result.InitializeProductionData(producers);

        result.ItemBalance = result.CargoAndInventoryCount + result.InProductionCount;

        return result;
    }

    public override string ToString()
    {
        return $"{Progress} {Item}";
    }

    /// <summary>
    /// Returns how much of subtractAmount the available units did not cover. With 5 available,
    /// subtracting 8 leaves a balance of -3 and returns 3; if the balance is already negative, the
    /// whole amount is returned.
    /// </summary>
    public int SubtractItems(int subtractAmount)
    {
        int availableAmount = AvailableItemAmount;

        ItemBalance -= subtractAmount;

        int amountDifference = availableAmount - AvailableItemAmount;
        return subtractAmount - amountDifference;
    }

    private void InitializeProductionData(HashSetReader<Producer> producers)
    {
        foreach (var producer in producers)
        {
            if (producer.InputsLoaded && RecipeMatches(producer.ActiveRecipe))
            {
                // Output per craft times the loaded input count; for example, 2 per craft with 3
                // loaded gives 6.
                int loadedOutput = producer.ActiveRecipe.Output.Amount * producer.LoadedInputAmount;
                PartiallyProducedCount += producer.ActiveRecipe.Output.Amount * producer.Progress;
                MaxProgress = Mathf.Max(MaxProgress, producer.Progress);
                InProductionCount += loadedOutput;

                if (ProducerInfo.Producer == null)
                {
                    ProducerInfo.Producer = producer;
                    ProducerInfo.Recipe = producer.ActiveRecipe;
                }
            }
        }
    }

    private bool RecipeMatches(Recipe recipe)
    {
        if (RequiredRecipe != null)
        {
            return RequiredRecipe == recipe;
        }

        return recipe.Output.Item == Item;
    }
}

/*
 * Works out how the player can get a list of items and which quest steps to show for it. If the
 * group and cargo already hold everything, the step is done. Otherwise, once the requirement group
 * passes, each wanted item is broken down recursively into the static scratch lists: items to
 * mine, items to find, items to place into online cargo and items to pick up. Recipe inputs are
 * followed up to m_maxDepth levels. The four sub-tasks then run in a fixed order, and the first
 * one not done ends the update; the production list only builds its actions after all four pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rock;
using UnityEngine;
using UnityEngine.Assertions;

public class TaskProduce : TaskScriptList<InventoryItem>
{
    /// <summary>
    /// Recursion limit for recipe inputs: once depth reaches this value, TryAddRecipe gives up and
    /// the item is sent to the find and pickup lists instead.
    /// </summary>
    [SerializeField] int m_maxDepth = 5;

    [NotNull, SerializeField] Property m_requirementGroup;
    [NotNull, SerializeField] TaskMine m_taskMine;
    [NotNull, SerializeField] TaskFindItems m_taskFind;
    [NotNull, SerializeField] TaskPlaceItems m_taskPlaceOnline;
    [NotNull, SerializeField] TaskTakeItems m_taskTakeItems;
    [SerializeField] ProductionConfiguration m_productionConfiguration;
    [NotNull, SerializeField] List<ItemCategory> m_mineCategories;
    [NotNull, SerializeField] List<ItemDefinition> m_mineItems;
    [NotNull, SerializeField] ProducerFinder m_producerFinder;

    /// <summary>
    /// Scratch lists shared by every TaskProduce instance, filled by Add within one
    /// OnUpdateProgress call inside the Temporary scopes below.
    /// </summary>
    static List<InventoryItem> m_tmpMine = new List<InventoryItem>(16);
    static List<InventoryItem> m_tmpFind = new List<InventoryItem>(16);
    static List<InventoryItem> m_tmpOnline = new List<InventoryItem>(16);
    static List<InventoryItem> m_tmpPickup = new List<InventoryItem>(16);
    static ProductionList m_productionList = new ProductionList(16);

    protected override bool OnUpdateProgress(in List<InventoryItem> items)
    {
        if (items.CalculateProgress(DorvoriaQuestContext.PlayerBinding.GroupAndCargo).IsCompleted)
            return true;

        // A failed requirement check leaves the step not done and builds no lists.
        if (!QuestRequirements.CheckRequirements(m_requirementGroup, DorvoriaQuestContext.PlayerBinding))
            return false;

        using (m_tmpMine.Temporary())
        using (m_tmpFind.Temporary())
        using (m_tmpOnline.Temporary())
        using (m_tmpPickup.Temporary())
        using (m_productionList.Temporary(DorvoriaQuestContext.PlayerBinding.FacilityProducers))
        {
            // Each requested item starts at depth 0, not online, with missing and total both equal
            // to its requested amount.
            foreach (var item in items)
                Add(item.Item, item.Amount, item.Amount);

            if (!m_taskMine.UpdateProgress(m_tmpMine))
                return false;

            if (!m_taskFind.UpdateProgress(m_tmpFind))
                return false;

            if (!m_taskPlaceOnline.UpdateProgress(m_tmpOnline))
                return false;

            if (!m_taskTakeItems.UpdateProgress(m_tmpPickup))
                return false;

            // m_tmpPickup is handed to Produce after the take task has used it.
            return m_productionList.Produce(Actions, in m_productionConfiguration, m_tmpPickup);
        }
    }

    /// <summary>
    /// Mineable items (by category or by explicit item) go to the mine list and to the online or
    /// pickup list. Any other item tries the recipe path first and only falls back to find and
    /// pickup when no recipe or producer is found.
    /// </summary>
    void Add(ItemDefinition item, int missingAmount, int totalAmount, int depth = 0, bool online = false)
    {
        // A zero or negative total ends the recursion for this branch.
        if (totalAmount <= 0)
            return;

        if (m_mineCategories.Contains(item.Category) || m_mineItems.Contains(item))
        {
            AddItem(item, missingAmount, m_tmpMine);
            AddItem(item, missingAmount, online ? m_tmpOnline : m_tmpPickup);
        }
        else if (!TryAddRecipe(item, missingAmount, totalAmount, depth))
        {
            GetItemAmounts(item, out int onlineAmount, out int inventoryAmount);
            // A new find entry is missing plus what is already held in online cargo and inventory,
            // e.g. missing 3, online 2, inventory 1 gives 6.
            AddItem(item, missingAmount, onlineAmount + inventoryAmount, m_tmpFind);
            AddItem(item, missingAmount, online ? onlineAmount : inventoryAmount, online ? m_tmpOnline : m_tmpPickup);
        }
    }

    bool TryAddRecipe(ItemDefinition item, int missingAmount, int totalAmount, int depth)
    {
        // AppendProductionItem may lower missingAmount through ref, presumably by what cargo and
        // inventory already cover. A ref local lets ProducerInfo be written back into the stored
        // entry.
        ref var itemToProduce = ref m_productionList.AppendProductionItem(DorvoriaQuestContext.PlayerBinding.FacilityCargo, DorvoriaQuestContext.PlayerBinding.GroupInventory, item, ref missingAmount, totalAmount);

        // Nothing is left to make, so the item counts as handled without a producer.
        if (missingAmount <= 0)
            return true;

        if (depth >= m_maxDepth)
            return false;

        var producerInfo = itemToProduce.ProducerInfo;
        if (!TryGetProducer(item, ref producerInfo))
            return false;
        // The chosen producer is written back into the production list entry through the ref
        // local.
        itemToProduce.ProducerInfo = producerInfo;

        // Inputs are sent to the online list when the chosen producer pulls items from the
        // facility's online cargo.
        AddRecipeInputs(itemToProduce.Recipe, missingAmount, totalAmount, depth,
            producerInfo.PullsItemsFrom(DorvoriaQuestContext.PlayerBinding.FacilityOnlineCargo));

        return true;
    }

    /// <summary>
    /// An entry already marked primary keeps its producer. Otherwise the best producer and recipe
    /// near the player is searched for, and failing that an existing producer is kept and marked
    /// primary. With neither, the result is false.
    /// </summary>
    bool TryGetProducer(ItemDefinition item, ref ProducerInfo info)
    {
        if (info.IsPrimary)
            return true;

        if (m_producerFinder.Data.TryFindBestProducerAndRecipe(item,
            DorvoriaQuestContext.PlayerBinding.FacilityProducers, DorvoriaQuestContext.PlayerBinding.GroupAndCargo,
            DorvoriaQuestContext.PlayerBinding.Player.transform.position, out var found))
        {
            info = found;
            return true;
        }

        if (info.Producer != null)
        {
            info.IsPrimary = true;
            return true;
        }

        return false;
    }

    void AddRecipeInputs(Recipe recipe, int missingAmount, int requiredAmount, int depth, bool online)
    {
        // The counts are whole recipe runs rounded up, e.g. required 7 with output 3 gives 3 runs,
        // so an input of amount 2 becomes 6.
        var requiredCount = MathUtil.DivByCeil(requiredAmount, recipe.Output.Amount);
        var missingCount = MathUtil.DivByCeil(missingAmount, recipe.Output.Amount);
        foreach (var input in recipe.Inputs)
            Add(input.Item, missingCount * input.Amount, requiredCount * input.Amount, depth + 1, online);
    }

    void GetItemAmounts(ItemDefinition item, out int onlineAmount, out int inventoryAmount)
    {
        onlineAmount = 0;
        inventoryAmount = 0;

        // When several entries match, the last one visited in ItemsReversed order sets both
        // counts. With no match, both stay 0.
        foreach (var itemToProduce in m_productionList.ItemsReversed)
        {
            if (itemToProduce.Item == item)
            {
                onlineAmount = itemToProduce.CargoCount;
                inventoryAmount = itemToProduce.InventoryCount;
            }
        }
    }

    static void AddItem(ItemDefinition item, int amount, List<InventoryItem> items)
    {
        AddItem(item, amount, 0, items);
    }

    /// <summary>
    /// existingAmount is only used when a new entry is created. If the item is already listed, only
    /// amount is added to it.
    /// </summary>
    static void AddItem(ItemDefinition item, int amount, int existingAmount, List<InventoryItem> items)
    {
        if (!IncreaseItemAmount(item, amount, items))
            items.Add(new InventoryItem(item, amount + existingAmount));
    }

    static bool IncreaseItemAmount(ItemDefinition item, int amount, List<InventoryItem> items)
    {
        // A non-positive amount reports success, so no entry is added for it even when the item is
        // not yet listed.
        if (amount <= 0)
            return true;

        for (var i = 0; i < items.Count; i += 1)
        {
            var itemToEdit = items[i];
            if (itemToEdit.Item != item)
                continue;

            itemToEdit.Amount += amount;
            // The changed entry is stored back into its list slot.
            items[i] = itemToEdit;
            return true;
        }

        return false;
    }
}

/*
 * Tracks whether its recipe was produced in one bit of the quest's Stage value and can find a
 * facility producer that is already running that recipe.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class TaskProduceRecipe : TaskScript<Recipe>
{
    [NotNull, SerializeField] TaskDescription m_noProducer;
    [NotNull, SerializeField] TaskProduce m_taskProduce;
    [NotNull, SerializeField] ProducerFinder m_producerFinder;
    [SerializeField, Tooltip("Each TaskProduceRecipe under one quest must have different value.")] int m_stageBit;
    [Validate("Stage bit should be in range of 0 and 30 inclusive")] bool ValidateStageBit => m_stageBit >= 0 && m_stageBit <= 30;

    static List<InventoryItem> m_tmpInputItems = new List<InventoryItem>(4);
    static ProductionList m_tmpProductionList = new ProductionList(1);

    /// <summary>
    /// One bit per task, e.g. m_stageBit 3 gives mask 8. The validator keeps the bit between 0 and
    /// 30, so the mask stays a positive int.
    /// </summary>
    public int StageMask => (1 << m_stageBit);
    public bool WasProduced
    {
        get => (QuestBehaviour.Quest.Stage & StageMask) != 0;
        // Setting to true ORs the bit in, and setting to false clears only that bit, leaving other
        // tasks' bits intact.
        private set => QuestBehaviour.Quest.Stage = value ? QuestBehaviour.Quest.Stage | StageMask : QuestBehaviour.Quest.Stage & ~StageMask;
    }

    /// <summary>
    /// Returns the first facility producer whose ActiveRecipe is this recipe, marked not primary.
    /// With no such producer, info is default and the result is false.
    /// </summary>
    bool RecipeIsBeingProduced(Recipe recipe, out ProducerInfo info)
    {
        foreach (var producer in DorvoriaQuestContext.PlayerBinding.FacilityProducers)
        {
            if (producer.ActiveRecipe != recipe)
                continue;

            info.IsPrimary = false;
            info.Producer = producer;
            info.Recipe = recipe;
            return true;
        }

        info = default;
        return false;
    }
}

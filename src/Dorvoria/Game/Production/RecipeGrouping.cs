using System;
using UnityEngine;

/// <summary>A tab of a producer's recipe list (a category, an output item).</summary>
public struct RecipeGroup
{
    public string Name;
    public string Description;
    public Sprite Icon;
    public bool IsActive;
    public bool MarkedByQuest;
    /// <summary>What the recipes of the group share (e.g. the item category).</summary>
    public object GroupingKey;
}

/// <summary>Sorts the recipes a producer shows into groups (tabs) and keeps the active group.</summary>
public interface IRecipeGrouping
{
    void Add(Recipe recipe, RecipeGroupingData data);
    void SetActiveGroup(RecipeGroup group);
    void Sort(RecipeGroupingData data);
}

/// <summary>The producer window, as the recipe lists inside it see it.</summary>
public interface IFactoryUi
{
    GameObject Factory { get; }
    ArrayReader<RecipeCategory> Categories { get; }
    IRecipeGrouping Grouping { get; }
    Recipe Recipe { get; set; }
    int QueueSize { get; set; }
    bool IsVisible(Recipe recipe);
}

/// <summary>Shows a notice when the producer of this object produced a recipe, while enabled.</summary>
public class RecipeProducedEventHandler : EventHandlerBehaviour<RecipeProducedEvent>
{
    [SerializeField, NotNull, Tooltip("Notice shown, {0} is the produced item")]
    private HudNotification m_notification;

    protected override void OnEvent(RecipeProducedEvent args)
    {
        if (args.Recipe != null && args.Recipe.Output.Item != null)
            HudNotifications.Add(m_notification, args.Recipe.Output.Item.Name);
    }
}

/// <summary>Settings of a quest's production helper: which producers are searched and which recipes come first.</summary>
[Serializable]
public struct ProducerFinderData
{
    [Tooltip("Categories searched, in order of preference")] public RecipeCategory[] ManufactureCategories;
    [Tooltip("Recipes preferred when several produce the item")] public Recipe[] PreferedRecipes;
    [Tooltip("Recipes whose inputs are looked for in the inventories first")] public Recipe[] InventoryCheckedRecipes;
}

/// <summary>Quest actions of the production helper: what the players are told to do to produce an item.</summary>
[Serializable]
public struct ProductionConfiguration
{
    public TaskDescription TurnStationOn;
    public TaskDescription ProduceAction;
    public TaskDescription ProduceOthers;
    public TaskDescription ProduceShareItems;
    public TaskDescription TakeProducedItem;
    public TaskDescription MakeSpaceInOnlineCargo;
    public TaskDeployAny TaskDeploy;
    public TaskPlaceItems TaskPlaceOnline;
    public TaskTakeItems TaskTakeItems;
}

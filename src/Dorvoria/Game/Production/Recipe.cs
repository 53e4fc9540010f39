using System;
using UnityEngine;

/// <summary>Category of recipes: which producers and production modules can manufacture a recipe.</summary>
[CreateAssetMenu(menuName = "Production/Recipe Category")]
public class RecipeCategory : Definition
{
}

/// <summary>Kind of factory (production points and modules are counted per factory type).</summary>
[CreateAssetMenu(menuName = "Production/Factory Type")]
public class FactoryType : Definition
{
}

/// <summary>Recipe: inputs consumed and the output produced by a producer of one of its categories.</summary>
[CreateAssetMenu(menuName = "Production/Recipe")]
public class Recipe : Definition
{
    [SerializeField] private InventoryItem m_output;
    [SerializeField] private InventoryItem[] m_inputs = EmptyArray<InventoryItem>.Value;
    [SerializeField, Tooltip("Seconds to produce one output")] private float m_productionTime = 10;
    [SerializeField] private RecipeCategory[] m_categories = EmptyArray<RecipeCategory>.Value;
    [SerializeField, Tooltip("Upgrades the drillship must have installed")] private ItemDefinition[] m_requiredUpgrades = EmptyArray<ItemDefinition>.Value;
    [SerializeField, Tooltip("Sorting order within recipe lists")] private int m_order;

    [NonSerialized] private InventoryItem[] m_uniqueInputs;
    [NonSerialized] private InventoryUniqueList m_uniqueList;

    public InventoryItem Output => m_output;
    public InventoryItem[] Inputs => m_inputs;
    public float ProductionTime => m_productionTime;
    public RecipeCategory[] Categories => m_categories;
    public ItemDefinition[] RequiredUpgrades => m_requiredUpgrades;
    public int Order => m_order;

    /// <summary>The inputs with the same item and stats merged into one entry.</summary>
    public InventoryUniqueList UniqueInputs
    {
        get
        {
            if (m_uniqueInputs == null)
            {
                m_uniqueInputs = new InventoryItem[m_inputs.Length];
                m_uniqueList = InventoryUniqueList.Create(new InventoryReader(m_inputs, m_inputs.Length), m_uniqueInputs);
            }
            return m_uniqueList;
        }
    }

    public Sprite GetIcon() => m_output.Item != null ? m_output.Item.Icon : null;

    public bool HasCategory(ArrayReader<RecipeCategory> categories)
    {
        foreach (var category in categories)
        {
            if (Array.IndexOf(m_categories, category) >= 0)
                return true;
        }
        return false;
    }

    public override string ToString() => m_output.Item != null ? $"{name} ({m_output})" : name;
}

/// <summary>A recipe with the number of times to produce it (a production queue slot).</summary>
[Serializable]
public struct RecipeAmount
{
    public Recipe Recipe;
    public int Amount;
}

/// <summary>Raised on the producer's object when it produced a recipe.</summary>
public struct RecipeProducedEvent
{
    public Recipe Recipe;
}

/// <summary>A queue of recipes to produce (a factory station, a factory hub).</summary>
public interface IProductionQueue
{
    int QueueSize { get; }
    RecipeAmount this[int queueIndex] { get; }
}

/// <summary>How a factory hub fills its factory from its slots.</summary>
public enum FactoryHubMode
{
    /// <summary>Produces the slots in order, each slot is removed when produced.</summary>
    Queue,
    /// <summary>Produced items go back at the end of the queue.</summary>
    LoopedQueue,
    /// <summary>Produces until the storage holds the slot's amount.</summary>
    Threshold,
    /// <summary>Produces the slot that is the furthest from its amount first.</summary>
    Proportional,
    /// <summary>Produces the slots over and over.</summary>
    Infinite,
}

public enum ProducerState
{
    Default,
    InputInventoryUnavailable,
    InputMissing,
    OutputInventoryUnavailable,
    OutputFull,
    TechnologyMissing,
    ProductionUnitMissing,
}

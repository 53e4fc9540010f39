/*
 * Adds this module's production points to a TrainProduction group found on a parent, but only
 * while that group is producing and, for a module that draws energy, only while it is powered.
 * Awake registers the module with the group for its factory type. OnEnable, OnDisable and Update
 * keep the group's active-point tally in step by always withdrawing the amount last registered
 * before adding a new one. Update also switches the energy consumer on or off and tells the
 * packable module whether it is running.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Execution order 1 makes Unity run this component's Awake, OnEnable and Update after components
/// left at the default order 0.
/// </summary>
[DefaultExecutionOrder(1)]
public class ProductionModule : MonoBehaviour, IStatsProvider
{
    [SerializeField]
    [Tooltip("How many production points this module provides")]
    private int m_points = 1;
    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_module")]
    [FormerlySerializedAs("m_itemPrefab")]
    private ItemObject m_itemObject;
    [SerializeField]
    private EnergyConsumer m_consumer;
    [SerializeField]
    private PackableModule m_packableModule;
    [NotNull]
    [Tooltip("Categories that can be manufactured by this module")]
    [SerializeField]
    private RecipeCategory[] m_categories = EmptyArray<RecipeCategory>.Value;
    [NotNull]
    [SerializeField]
    private FactoryType m_factoryType;

    private TrainProduction.GroupInfo m_productionGroup;
    /// <summary>
    /// Either 0 or m_points, as Update sets it. The group is always told the exact amount being
    /// withdrawn, so this must equal what was last registered.
    /// </summary>
    private int m_activePoints;

    public FactoryType              FactoryType     => m_factoryType;

    public int                      Points          => m_points;
    public int                      ActivePoints    => m_activePoints;

    public PackableModule           PackableModule  => m_packableModule;
    public ItemObject               ItemObject      => m_itemObject;

    public ArrayReader<RecipeCategory>  Categories  => m_categories ?? EmptyArray<RecipeCategory>.Value;

    /// <summary>
    /// Editor Reset fills both references from the same GameObject when the component is first
    /// added.
    /// </summary>
    private void Reset()
    {
        m_itemObject = GetComponent<ItemObject>();
        m_packableModule = GetComponent<PackableModule>();
    }

    private void Awake()
    {
        // With no TrainProduction parent, m_productionGroup stays null. Update then computes zero
        // points, so SetActivePoints never reaches the group.
        if (gameObject.TryGetComponentInParent<TrainProduction>(out var production))
        {
            m_productionGroup = production.GetOrCreate(m_factoryType);
            m_productionGroup.Register(this);
        }

        if (m_consumer != null)
        {
            // The consumer starts off, and Update turns it on only while the group is producing.
            m_consumer.enabled = false;
        }
    }

    private void OnDestroy()
    {
        if (m_productionGroup != null)
        {
            m_productionGroup.Unregister(this);
            m_productionGroup = null;
        }
    }

    private void OnEnable()
    {
        if (m_productionGroup != null)
        {
            // Registers with zero points so the group counts the module as active at once. Update
            // raises this to m_points once production runs.
            m_activePoints = 0;
            m_productionGroup.RegisterActive(this, m_activePoints);
        }
    }

    private void OnDisable()
    {
        if (m_consumer != null)
        {
            m_consumer.enabled = false;
        }

        if (m_productionGroup != null)
        {
            m_productionGroup.UnregisterActive(this, m_activePoints);
            m_activePoints = 0;
        }
    }

    private void Update()
    {
        // Example: the group is producing and the consumer needs 2 energy per second but is
        // unpowered. The consumer is enabled, isProducing turns false and active points stay 0. A
        // consumer needing 0 energy per second is left untouched and does not gate production.
        var isProducing = m_productionGroup != null && m_productionGroup.IsProducing;

        if (m_consumer != null && m_consumer.EnergyPerSecond > 0f)
        {
            m_consumer.enabled = isProducing;
            isProducing &= m_consumer.IsPowered;
        }

        SetActivePoints(isProducing ? m_points : 0);

        if (m_packableModule != null)
        {
            m_packableModule.SetRunningState(isProducing);
        }
    }

    private void SetActivePoints(int points)
    {
        // Acts only on a change, so the group sees a matched pair: going from 0 to 3 withdraws 0
        // and then registers 3.
        if (m_activePoints != points)
        {
            m_productionGroup.UnregisterActive(this, m_activePoints);
            m_activePoints = points;
            m_productionGroup.RegisterActive(this, m_activePoints);
        }
    }

    void IStatsProvider.GetStats(PropertySet result)
    {
        // Reports the full rated points, not the points currently active.
        result.Set(RuntimeAssetCache<DynamicStats>.Instance.ProductionPoints, m_points);
    }
}

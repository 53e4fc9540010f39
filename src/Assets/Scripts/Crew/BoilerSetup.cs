/*
 * Copies the train's core upgrade values onto this wagon's inventory capacity and power-plant fuel
 * efficiency and energy per second. Awake finds the Train above the wagon and binds an
 * upgrade-change subscriber. OnEnable subscribes and applies the current values at once, and each
 * later upgrade change applies them again. If no Train is found, nothing is subscribed or applied.
 */
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
///  Update the boiler properties when upgrading the train.
/// </summary>
public class BoilerSetup : MonoBehaviour
{
    [NotNull]
    [SerializeField] private Wagon m_segment;

    [NotNull]
    [SerializeField] private Inventory m_inventory;

    [NotNull]
    [SerializeField] private PowerPlant m_powerPlant;

    private Train m_train;
    private EventSubscriber<TrainUpgradesChanged> m_upgradesChanged;

    /// <summary>
    /// Editor default wiring: the wagon comes from the parents, and the inventory and power plant
    /// come from that wagon.
    /// </summary>
    private void Reset()
    {
        m_segment = GetComponentInParent<Wagon>();
        m_segment.TryGetComponentSafe(out m_inventory);
        m_segment.TryGetComponentSafe(out m_powerPlant);
    }

    private void Awake()
    {
        m_train = m_segment.GetComponentInParent<Train>();

        if (m_train != null)
        {
            m_upgradesChanged.Init(m_train.Upgrades.Events, OnUpgradeChanged);
        }
    }

    private void OnEnable()
    {
        if (m_train != null)
        {
            m_upgradesChanged.Subscribe();
            // Applied here as well as on events because no upgrade events are received while the
            // component is unsubscribed.
            SetBoilerParameters(m_train.Upgrades.Core);
        }
    }

    private void OnDisable()
    {
        if (m_train != null)
        {
            m_upgradesChanged.Unsubscribe();
        }
    }

    private void OnUpgradeChanged(TrainUpgradesChanged eventArgs)
    {
        SetBoilerParameters(m_train.Upgrades.Core);
    }

    private void SetBoilerParameters(TrainCoreItemDefinition coreItem)
    {
        m_inventory.SetCapacity(coreItem.InventoryCapacity);
        m_powerPlant.FuelEfficiency = coreItem.BoilerFuelEfficiency;
        m_powerPlant.EnergyPerSecond = coreItem.BoilerEnergyPerSecond;

        // Update production after changing properties.
        if (m_powerPlant.Runtime != null)
        {
            m_powerPlant.Runtime.UpdateNominalProduction();
        }
    }
}

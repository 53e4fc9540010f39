/*
 * Represents one train subsystem that uses energy, and tracks whether it is currently powered as a
 * functional condition. It registers with the parent TrainRuntime while enabled, and power changes
 * come through IsPowered. Powering down starts a cooldown of about two seconds, and during it
 * every power request, including a power-on, leaves the consumer unpowered. The consumer also
 * reports its EnergyPerSecond as a stat.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Controls energy consumption of train subsystems.
/// </summary>
public class EnergyConsumer : NetworkBehaviour, IFunctionalCondition, IStatsProvider
{
    //================================================================================
    // Serialized Fields
    //================================================================================

    [Tooltip("Consumer priority, higher value equals higher priority")]
    public int Priority;

    [Tooltip("How much energy is consumed per second")]
    public float EnergyPerSecond = 1;

    [NotNull, SerializeField] ItemDefinition m_item;

    //================================================================================
    // Private Fields
    //================================================================================

    TrainRuntime m_runtime;

    //State
    double m_cooldownEnd;
    FunctionalConditionValue m_hasEnoughEnergyCondition = new FunctionalConditionValue();

    //================================================================================
    // Properties
    //================================================================================

    public ItemDefinition Item => m_item;

    /// <summary>
    /// Time.timeAsDouble is compared with the cooldown end stored as a double.
    /// </summary>
    public bool IsOnCooldown => Time.timeAsDouble < m_cooldownEnd;

    public bool IsPowered
    {
        get { return m_hasEnoughEnergyCondition.IsFunctional; }
        set { SetPowered(value); }
    }

    /// <summary>
    /// Powered consumers report their full rate; unpowered ones report zero.
    /// </summary>
    public float CurrentConsumptionPerSecond => m_hasEnoughEnergyCondition.IsFunctional ? EnergyPerSecond : 0.0f;

    FunctionalCondition IFunctionalCondition.Condition => m_hasEnoughEnergyCondition;

    //================================================================================
    // Unity Methods
    //================================================================================

    protected override void Reset()
    {
        base.Reset();

        // Editor reset takes the item from an ItemObject on the same object, when there is one.
        if (TryGetComponent(out ItemObject visibleAsItem))
            m_item = visibleAsItem.Item;
    }

    void Awake()
    {
        m_runtime = GetComponentInParent<TrainRuntime>();
    }

    void OnEnable()
    {
        // Clearing the cooldown lets a re-enabled consumer be powered at once.
        m_cooldownEnd = 0.0f;
        m_runtime.RegisterConsumer(this);
    }

    void OnDisable()
    {
        // Marks the consumer unpowered without starting a cooldown.
        m_hasEnoughEnergyCondition.IsFunctional = false;
        m_runtime.UnregisterConsumer(this);
    }

    void SetPowered(bool isPowered)
    {
        // During the cooldown, even a power-on request leaves the consumer unpowered.
        if (IsOnCooldown)
        {
            m_hasEnoughEnergyCondition.IsFunctional = false;
            return;
        }

        if (isPowered == false)
        {
            // Don't consume for a while if we powered down.
            m_hasEnoughEnergyCondition.IsFunctional = false;
            // The cooldown is 2 s ± 0.2 s. For example, Random.value 0.75 gives (1.5 − 1) × 0.2 =
            // 0.1, for 2.1 s. A later power-off request starts a new cooldown.
            m_cooldownEnd = Time.timeAsDouble + 2.0f + (UnityEngine.Random.value * 2 - 1) * 0.2f;
        }
        else
        {
            m_hasEnoughEnergyCondition.IsFunctional = true;
        }
    }

    void IStatsProvider.GetStats(PropertySet result)
    {
        DynamicStats stats = RuntimeAssetCache<DynamicStats>.Instance;

        // Stats report the configured rate, even when the consumer is unpowered.
        result.Set(stats.EnergyConsumption, EnergyPerSecond);
    }
}

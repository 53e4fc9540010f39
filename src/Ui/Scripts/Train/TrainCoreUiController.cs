using UnityEngine;

/// <summary>
/// Controller for displaying train status.
/// </summary>
public class TrainCoreUiController : UiController
{
    private TrainCore m_core;
    private TrainRuntime m_runtime;

    public TrainCore Core => m_core;
    public TrainRuntime Runtime => m_runtime;

    public int CoreSlots => m_core.UsedSlotCount;
    public int MaxCoreSlots => m_core.SlotCapacity;
    public float CoreSlotUsage => m_core.SlotUsage;

    public float Energy => m_runtime.Energy;
    public float MaxEnergy => m_runtime.MaxEnergy;
    public float EnergyLevel => Energy / MaxEnergy;
    public float Hull => m_runtime.Hull;
    public float MaxHull => m_runtime.MaxHull;
    public float HullLevel => Hull / MaxHull;
    public float EnergyProduction => m_runtime.EnergyProduction;
    public float EnergyConsumption => m_runtime.EnergyConsumption;
    public float EnergyBalance => EnergyProduction - EnergyConsumption;

    public float EnergyProductionNominal => m_runtime.EnergyProductionNominal;
    public float EnergyConsumptionNominal => m_runtime.EnergyConsumptionNominal;
    public float EnergyBalanceNominal => EnergyProductionNominal - EnergyConsumptionNominal;

    private void OnEnable()
    {
        m_core = GetComponentInParent<TrainCore>();
        m_runtime = GetComponentInParent<TrainRuntime>();
    }
}

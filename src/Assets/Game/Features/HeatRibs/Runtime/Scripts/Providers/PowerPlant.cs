/*
 * Makes a train power plant that burns fuel items from cargo and produces energy. On the server,
 * each Update works out the frame's fuel use, checks stored fuel or loads more from cargo, and
 * updates m_hasFuel. A change to m_hasFuel registers or unregisters the plant as a producer with
 * the runtime and marks it dirty, so clients receive the flag in OnSerialize and OnDeserialize and
 * mirror the registration. While fuelled and running, the plant spends stored fuel and reports
 * EnergyPerSecond to the runtime. AutoRegulate then switches the IRunning target on and off
 * between StartThreshold and StopThreshold.
 */
using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// Power plant that is capable of consuming one or multiple item types as a fuel.
/// </summary>
public class PowerPlant : NetworkBehaviour, IStatsProvider, IPersistentBehaviour<DataPowerPlant>
{
    //================================================================================
    // Serialized Fields
    //================================================================================

    [Tooltip("Item representing this power plant")]
    public ItemDefinition Item;

    /// <summary>
    /// Multiplier on each fuel item's energy when the item is loaded into StoredFuelEnergy.
    /// </summary>
    [Tooltip("How much energy is extracted from fuel")]
    public float FuelEfficiency = 100;

    [Tooltip("How much energy is created per second")]
    public float EnergyPerSecond = 10;

    [Tooltip("Fuel consumed by power plant, ordered by priority")]
    public ItemDefinition[] Fuel;

    [Tooltip("Float stat on fuel items, which represents amount of energy in fuel, when not present, it's considered to be one")]
    public ItemStat FuelEnergyStat;

    /// <summary>
    /// Cast to IRunning in Awake, so an object that does not implement IRunning throws
    /// InvalidCastException there.
    /// </summary>
    [RefType(typeof(IRunning))]
    public UnityEngine.Object RunTarget;

    /// <summary>
    /// Filled by LoadFuel and drained by EnergyPerSecond times frame time while running.
    /// </summary>
    [Tooltip("Amount of fuel stored in power plant in energy units")]
    public float StoredFuelEnergy;

    [Tooltip("How many items of fuel to preload")]
    public int FuelItemPreloadCount = 1;

    /// <summary>
    /// Together with StopThreshold this gives hysteresis: with 0.9 and 1.0, the plant starts below
    /// 90 % ship energy and stops once energy reaches 100 %.
    /// </summary>
    [Range(0f, 1f)]
    [Tooltip("Power plant enters running mode when PowerLevel is lower than this")]
    public float StartThreshold = 0.9f;
    [Range(0f, 1f)]
    [Tooltip("Power plant enters standby mode when PowerLevel is this or higher")]
    public float StopThreshold = 1f;

    //================================================================================
    // Private Fields
    //================================================================================

    float m_nextFuelCheck = -1;

    OnlineCargo m_cargo;
    TrainRuntime m_runtime;
    IRunning m_running;
    bool m_hasFuel;

    //================================================================================
    // Getters
    //================================================================================

    [DisplayPlay(45)]
    public float CurrentProductionPerSecond => m_running.IsRunning ? EnergyPerSecond : 0.0f;

    /// <summary>
    /// With equal thresholds, for example both zero, auto regulation is off and AutoRegulate keeps
    /// the plant running whenever it has fuel.
    /// </summary>
    [Display(51, Tooltip = "True when auto regulation is enabled, set both StartThreshold and StopThreshold to zero to disable")]
    public bool AutoRegulation => StartThreshold < StopThreshold;

    [Display(57, Tooltip = "Amount of energy available on ship, when some backup energy is missing, it's considered zero")]
    public float ShipEnergyLevel => m_runtime != null ? m_runtime.EnergyLevel : 0.0f;

    /// <summary>
    /// With no fuel types the per-frame consumption is zero, so the stored-fuel check always passes
    /// and cargo is never touched.
    /// </summary>
    public bool NeedsFuel => Fuel != null && Fuel.Length > 0;

    public TrainRuntime Runtime => m_runtime;

    //================================================================================
    // Unity Methods
    //================================================================================

    void Awake()
    {
        // The null check lets this lookup run only once. m_sendInterval is inherited from
        // NetworkBehaviour.
        if (m_runtime == null)
        {
            m_sendInterval = 0.5f;
            m_cargo = GetComponentInParent<OnlineCargo>();
            m_runtime = GetComponentInParent<TrainRuntime>();
            m_running = (IRunning)RunTarget;
        }
    }

    void OnEnable()
    {
        // Registers again after a re-enable only if the plant still had fuel.
        if (m_hasFuel)
        {
            m_runtime.RegisterProducer(this);
        }
    }

    void OnDisable()
    {
        // Stops the run target and withdraws this plant from production until it is enabled again.
        m_running.IsRunning = false;
        m_runtime.UnregisterProducer(this);
    }

    void Update()
    {
        UpdateProduction();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Only the fuel flag is synced; every write sends it whether or not it changed.
        writer.WriteBool(m_hasFuel);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_hasFuel = reader.ReadBool();

        if (m_runtime != null)
        {
            // A client registers only while this component is active and enabled, which matches
            // OnEnable and OnDisable on the server.
            Register(m_hasFuel && isActiveAndEnabled);
        }
    }

    //================================================================================
    // Private Methods
    //================================================================================

    void UpdateProduction()
    {
        // Fuel and production logic runs only on the server; clients follow through the synced
        // flag.
        if (NetworkServer.active == false)
        {
            return;
        }

        // For example, 10 energy per second at a 0.02 s frame needs 0.2 stored energy this frame.
        float fuelConsumption = NeedsFuel ? EnergyPerSecond * Time.deltaTime : 0.0f;

        // Short-circuit: cargo is touched only when stored fuel cannot cover this frame.
        SetHasFuel(StoredFuelEnergy >= fuelConsumption || LoadFuel());

        if (m_hasFuel == false)
        {
            // A remainder too small for one frame is thrown away once fuel runs out.
            StoredFuelEnergy = 0.0f;
        }

        if (m_hasFuel && m_running.IsRunning)
        {
            StoredFuelEnergy -= fuelConsumption;
            // The runtime is passed the per-second rate, not the frame-scaled amount subtracted
            // above.
            m_runtime.CreateEnergy(EnergyPerSecond);
        }

        AutoRegulate();
    }

    void AutoRegulate()
    {
        if (m_hasFuel == false)
        {
            m_running.IsRunning = false;
            return;
        }
        if (AutoRegulation)
        {
            float energyLevel = ShipEnergyLevel;
            // Between the thresholds neither branch matches, so the running state is kept. For
            // example, 0.95 with thresholds 0.9 and 1.0 leaves it unchanged.
            if (!m_running.IsRunning && energyLevel < StartThreshold)
            {
                m_running.IsRunning = true;
                return;
            }
            if (m_running.IsRunning && energyLevel >= StopThreshold)
            {
                m_running.IsRunning = false;
                return;
            }
        }
        else
        {
            m_running.IsRunning = true;
        }
    }

    void SetHasFuel(bool hasFuel)
    {
        // Acts only on a change, so the dirty bit and producer registration are not repeated every
        // frame.
        if (m_hasFuel != hasFuel)
        {
            m_hasFuel = hasFuel;
            SetDirtyBit(uint.MaxValue);
            Register(hasFuel);
        }
    }

    void Register(bool register)
    {
        if (register)
        {
            m_runtime.RegisterProducer(this);
        }
        else
        {
            m_runtime.UnregisterProducer(this);
        }
    }

    bool LoadFuel()
    {
        // After a failed search, cargo is not checked again until m_nextFuelCheck.
        if (Time.time < m_nextFuelCheck)
        {
            return false;
        }

        // The first fuel type, in array order, with any items in cargo is used. Up to
        // max(FuelItemPreloadCount, 1) items are taken, so a count of zero still takes one.
        foreach (ItemDefinition item in Fuel)
        {
            if (item != null && m_cargo != null)
            {
                int removed = m_cargo.Remove(gameObject, item, PropertySetReader.EmptySet, System.Math.Max(FuelItemPreloadCount, 1));
                if (removed > 0)
                {
                    // For example, 3 items with an energy stat of 2 and efficiency 100 add 600.
                    StoredFuelEnergy += GetEnergy(item) * FuelEfficiency * removed;
                    return true;
                }
            }
        }

        // The next retry comes 1.3 to 1.5 s later, at a random delay.
        m_nextFuelCheck = Time.time + UnityEngine.Random.Range(1.3f, 1.5f);
        return false;
    }

    float GetEnergy(ItemDefinition fuel)
    {
        // The value falls back to 1 when no stat is configured, when the item lacks it, or when it
        // holds no float.
        if (FuelEnergyStat != null && fuel.Stats.TryGet(FuelEnergyStat, out var value))
        {
            return value.GetValueOrDefault(PropertyType.Float, 1f);
        }

        return 1f;
    }

    void IStatsProvider.GetStats(PropertySet result)
    {
        DynamicStats stats = RuntimeAssetCache<DynamicStats>.Instance;

        result.Set(stats.EnergyProduction, EnergyPerSecond);

        // Efficiency is listed in stats only when it is positive.
        if (FuelEfficiency > 0)
        {
            result.Set(stats.FuelEfficiency, FuelEfficiency);
        }
    }

    //================================================================================
    // IPersistentBehaviourBase implementation
    //================================================================================

    void IPersistentBehaviour<DataPowerPlant>.Load(DataPowerPlant data)
    {
        StoredFuelEnergy = data.StoredFuelEnergy;
    }

    void IPersistentBehaviourBase<DataPowerPlant>.Save(DataPowerPlant data)
    {
        data.StoredFuelEnergy = StoredFuelEnergy;
    }
}

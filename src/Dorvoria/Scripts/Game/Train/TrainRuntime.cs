using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Rock;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Tracks the train's stored energy, its registered energy consumers and producers, its modules and
/// its hull health. Energy values are sent to clients, which extrapolate between updates.
/// </summary>
public class TrainRuntime : NetworkStateComponent, IPersistentBehaviour<DataTrainRuntime>
{
    [NotNull]
    [SerializeField]
    TrainUpgrades m_upgrades;
    [NotNull]
    [SerializeField]
    Drillship m_drillship;
    [SerializeField]
    [FormerlySerializedAs("AutoDeployModules")]
    bool m_autoDeployModules = true;
    [SerializeField]
    [FormerlySerializedAs("Energy")]
    float m_energy;
    [SerializeField, Tooltip("How much health or less must drillship have to be claimable (when it has owner")]
    float m_claimHealthLevel = 0.4f;
    [SerializeField, Tooltip("How much health or less must drillship have to be claimable (when it has no owner)")]
    float m_claimHealthLevelOwnerless = 1.0f;

    static readonly RpcCall<TrainRuntime> m_rpcDeath = new(
        (comp, data) => comp.OnRpcDeath());

    float m_consumedPerSec, m_producedPerSec;
    float m_hp, m_maxHp;
    float m_scaledHpLevel;
    bool m_healthDirty;
    int m_hullHp = 1;
    int m_maxHullHp = 1;
    int m_modulesVersion;
    int m_producersVersion;
    int m_consumersVersion;
    /// <summary>
    /// A negative value marks the cached sum as stale. The Nominal getters recompute it on the next
    /// read.
    /// </summary>
    float m_consumptionNominal;
    float m_productionNominal;
    int m_balanceVersion;
    /// <summary>
    /// Starts at -1 so that the first UpdateConsumers call always builds the sorted snapshot, since
    /// m_consumersVersion starts at 0.
    /// </summary>
    int m_tmpConsumersVersion = -1;
    EnergyConsumer[] m_tmpConsumers = new EnergyConsumer[64];

    Dictionary<ItemObject, Health> m_modules = new(64);
    Dictionary<ItemDefinition, int> m_objectItems = new();
    HashSet<EnergyConsumer> m_energyConsumers = new();
    HashSet<PowerPlant> m_energyProducers = new();
    HashSet<Health> m_healths = new();

    public TrainRuntime()
    {
        m_sendInterval = 1.0f;
    }

    public float   Energy                 => m_energy;
    public Drillship Drillship            => m_drillship;
    public TrainUpgrades Upgrades         => m_upgrades;

    public bool AutoDeployModules
    {
        get => m_autoDeployModules;
        set
        {
            m_autoDeployModules = value;
            // Marks every dirty bit so that OnSerialize resends the flag byte.
            SetDirtyBit(uint.MaxValue);
        }
    }

    public float DamageLevel              => 1f - HealthLevel;
    public int   MaxSlots                 => m_upgrades.Core.SlotCount;
    public float MaxEnergy                => m_upgrades.Core.MaxEnergy;

    [Display(99)]
    public int   Hull                     => m_hullHp;
    [Display(105)]
    public int   MaxHull                  => m_maxHullHp;
    /// <summary>
    /// Returns 1 when no grid has a GridHealth. For example, hull 30 of 120 gives 0.25.
    /// </summary>
    public float HealthLevel              => m_maxHullHp > 0 ? (float)m_hullHp / m_maxHullHp : 1f;

    public float Hp                         { get { UpdateHealth(); return m_hp; } }
    public float MaxHp                      { get { UpdateHealth(); return m_maxHp; } }      // = Total module health
    public float HpLevel                    { get { UpdateHealth(); return m_maxHp > 0f ? m_hp / m_maxHp : 1f; } }  // = Total module health
    public float ScaledHpLevel              { get { UpdateHealth(); return m_scaledHpLevel; } }
    public float EnergyLevel                => Energy / MaxEnergy;
    public int   ModulesVersion             => m_modulesVersion;
    public int   ProducersVersion           => m_producersVersion;
    public int   ConsumersVersion           => m_consumersVersion;

    public bool  IsClaimable
    {
        get
        {
            var thresh = m_upgrades.Crew.IsClaimed ? m_claimHealthLevel : m_claimHealthLevelOwnerless;
            return HealthLevel <= thresh;
        }
    }

    [DisplayPlay(165, Name = "Modules")]
    DictionaryKeyReader<ItemObject, Health> Editor_Modules => Modules.Keys;
    public DictionaryReader<ItemObject, Health> Modules      => m_modules;
    [Display(179)]
    public HashSetReader<EnergyConsumer> EnergyConsumers    => m_energyConsumers;
    [Display(185)]
    public HashSetReader<PowerPlant> EnergyProducers        => m_energyProducers;
    [Display(191)]
    public HashSetReader<Health> HealthObjects              => m_healths;
    public DictionaryReader<ItemDefinition, int> ObjectItems => m_objectItems;

    public float EnergyConsumption { get; private set; }
    public float EnergyConsumptionNominal
    {
        get
        {
            if (m_consumptionNominal < 0)
            {
                m_consumptionNominal = 0f;
                foreach (var consumer in m_energyConsumers)
                    m_consumptionNominal += consumer.EnergyPerSecond;
            }
            return m_consumptionNominal;
        }
    }
    public float EnergyProduction { get; private set; }
    public float EnergyProductionNominal
    {
        get
        {
            if (m_productionNominal < 0)
            {
                m_productionNominal = 0f;
                foreach (var producer in m_energyProducers)
                    m_productionNominal += producer.EnergyPerSecond;
            }
            return m_productionNominal;
        }
    }

    void Update()
    {
        if (NetworkServer.active)
        {
            // GetVersion returns m_balanceVersion, so the rates are only sent again after one of
            // them moves beyond the 0.002 tolerance.
            if (!MathUtil.WithinFraction(EnergyConsumption, m_consumedPerSec, 0.002f) ||
                !MathUtil.WithinFraction(EnergyProduction,  m_producedPerSec, 0.002f))
                m_balanceVersion++;

            // Publishes the totals gathered since the last frame, then resets them.
            // UpdateConsumers and CreateEnergy then fill them for the next frame.
            EnergyConsumption = m_consumedPerSec;
            EnergyProduction = m_producedPerSec;
            m_consumedPerSec = 0;
            m_producedPerSec = 0;

            UpdateConsumers();
        }
        else
        {
            UpdateConsumers();
            // Clients predict energy from the last rates received in Deserialize, because
            // ConsumeEnergy changes nothing off the server.
            var delta = (m_producedPerSec - m_consumedPerSec) * Time.deltaTime;
            // Above MaxEnergy (for example 120 of 100), energy may only fall toward 0: a delta of
            // +5 keeps 120, and -5 gives 115.
            if (m_energy > MaxEnergy)
                m_energy += Mathf.Clamp(delta, -m_energy, 0);
            else
                m_energy = Mathf.Clamp(m_energy + delta, 0, MaxEnergy);
        }

        var prevHullHp = m_hullHp;
        CalculateHP(out m_hullHp, out m_maxHullHp);

        // Fires only on the transition to zero hull, so death is raised once. Because m_hullHp
        // starts at 1, a ship that is already at 0 on its first Update also fires.
        if (NetworkServer.active && prevHullHp > 0 && m_hullHp == 0 && !m_drillship.Indestructible)
        {
            gameObject.Raise(new DeathEvent(gameObject, DamageType.Explosive));
            m_rpcDeath.CallRpc(this);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        var bits = new SmallBitFieldBuffer();

        // OnDeserialize must read the bits in this same order.
        bits.Write(m_autoDeployModules);
        writer.WriteByte((byte)bits.BitField.Bits);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var bits = new SmallBitFieldBuffer(reader.ReadByte());
        m_autoDeployModules = bits.Read();
    }

    protected override int GetVersion() => m_balanceVersion;

    protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition)
        => 1.0f;

    protected override bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace,
        ref ServerCustomData customData)
    {
        // The three half floats below take 2 bytes each.
        const int size = 6;
        if (availableSpace < size)
            return false;

        writer.WriteHalf(m_energy);
        writer.WriteHalf(EnergyProduction);
        writer.WriteHalf(EnergyConsumption);

        return true;
    }

    protected override void Deserialize(NetworkReader reader)
    {
        m_energy = reader.ReadHalf();
        m_producedPerSec = reader.ReadHalf();
        m_consumedPerSec = reader.ReadHalf();
        // These are also stored in the accumulators so that the client's Update can extrapolate
        // with them.
        EnergyProduction = m_producedPerSec;
        EnergyConsumption = m_consumedPerSec;
    }

    void UpdateConsumers()
    {
        var consumersCount = m_energyConsumers.Count;
        // The snapshot is rebuilt and sorted only when the consumer set has changed. Array slots
        // past consumersCount keep stale entries.
        if (m_tmpConsumersVersion != m_consumersVersion)
        {
            m_tmpConsumersVersion = m_consumersVersion;

            if (consumersCount > m_tmpConsumers.Length)
            {
                var target = ArrayHelper.CalculateCapacity(m_tmpConsumers.Length, consumersCount);
                m_tmpConsumers = new EnergyConsumer[target];
            }

            m_energyConsumers.CopyTo(m_tmpConsumers);
            // Consumers are served in priority order, so when energy runs short the earlier ones
            // stay powered.
            Array.Sort(m_tmpConsumers, 0, consumersCount, EnergyConsumerPriorityComparer.Instance);
        }

        for (int i = 0; i < consumersCount; ++i)
        {
            var consumer = m_tmpConsumers[i];
            // Consumers on cooldown draw nothing and keep their previous IsPowered.
            if (consumer.IsOnCooldown)
                continue;

            consumer.IsPowered = ConsumeEnergy(consumer.EnergyPerSecond);
        }
    }

    void OnRpcDeath()
    {
        // NOTE: will receive on all clients and server; server already raised the event in Update
        if (!NetworkServer.active)
            gameObject.Raise(new DeathEvent(gameObject, DamageType.Explosive));
    }

    public void RegisterConsumer(EnergyConsumer consumer)
    {
        // Adding a consumer that is already registered is a no-op for the set, but the version
        // still changes.
        m_energyConsumers.Add(consumer);
        UpdateNominalConsumption();
        m_consumersVersion++;
    }

    public void UnregisterConsumer(EnergyConsumer consumer)
    {
        m_energyConsumers.Remove(consumer);
        UpdateNominalConsumption();
        m_consumersVersion++;
    }

    public void RegisterProducer(PowerPlant producer)
    {
        m_energyProducers.Add(producer);
        UpdateNominalProduction();
        m_producersVersion++;
    }

    public void UnregisterProducer(PowerPlant producer)
    {
        m_energyProducers.Remove(producer);
        UpdateNominalProduction();
        m_producersVersion++;
    }

    public void UpdateNominalConsumption()
    {
        m_consumptionNominal = -1;
    }

    public void UpdateNominalProduction()
    {
        m_productionNominal = -1;
    }

    public void RegisterObject(Health health, ItemObject itemObject)
    {
        if (itemObject != null)
        {
            // Throws if itemObject is already registered. A null itemObject still records its
            // health below.
            m_modules.Add(itemObject, health);
            if (itemObject.Item != null)
                m_objectItems[itemObject.Item] = m_objectItems.GetValueOrDefault(itemObject.Item) + 1;

            SetHealthDirty();
            m_modulesVersion++;
        }

        m_healths.Add(health);
    }

    public void UnregisterObject(Health health, ItemObject itemObject)
    {
        if (itemObject is not null && m_modules.Remove(itemObject))
        {
            // Counts per definition are only decremented when the module was actually registered.
            // The entry is dropped at zero.
            if (itemObject.Item != null && m_objectItems.TryGetValue(itemObject.Item, out var quantity))
            {
                if (quantity > 1)
                {
                    m_objectItems[itemObject.Item] = quantity - 1;
                }
                else
                {
                    m_objectItems.Remove(itemObject.Item);
                }
            }

            SetHealthDirty();
            m_modulesVersion++;
        }

        m_healths.Remove(health);
    }

    public void SetHealthDirty()
    {
        m_healthDirty = true;
    }

    void UpdateHealth()
    {
        if (m_healthDirty)
        {
            m_hp = 0;
            m_maxHp = 0;
            m_scaledHpLevel = 0;

            foreach (var (itemObject, health) in m_modules)
            {
                // Only exterior grid modules count toward module health.
                if (itemObject is GridModule { IsInteriorModule: false } module)
                {
                    m_hp += health.CurrentHP;
                    m_maxHp += health.MaxHP;
                    // Each module's health fraction is weighted by ModuleCount over the MaxHull
                    // from the last Update. For example, 50/100 with ModuleCount 2 and MaxHull 40
                    // adds 0.025.
                    m_scaledHpLevel += health.CurrentHP / health.MaxHP / MaxHull * module.ModuleCount; 
                }
            }

            m_healthDirty = false;
        }
    }
    
    void CalculateHP(out int hp, out int maxHp)
    {
        hp = 0;
        maxHp = 0;

        foreach (var grid in m_drillship.Grids)
        {
            // Grids without a GridHealth are skipped, so hp and maxHp are 0 when no grid has one.
            if (grid.TryGetComponentSafe<GridHealth>(out var gridHealth))
            {
                maxHp += gridHealth.MaxHull;
                hp += gridHealth.Hull;
            }
        }
    }

    [Button]
    void Editor_DestroyTrain()
    {
        StartCoroutine(DestroyCoroutine());
    }

    IEnumerator DestroyCoroutine()
    {
        var wait = new WaitForSeconds(0.05f);

        // Each grid's exterior modules are copied to an array before any damage is raised.
        var modules = m_drillship.Grids.SelectMany(g => g.Modules.Where(s => !s.IsInteriorModule).ToArray());
        foreach (var module in modules)
        {
            module.gameObject.Raise(new DamageEvent(1000000, DamageType.Unknown, module.transform.position, module.transform.forward, gameObject));
            yield return wait;
        }
    }

    public void CreateEnergy(float productionPerSecond)
    {
        if (productionPerSecond > 0)
        {
            // An amount of 10 per second at a deltaTime of 0.02 adds 0.2. Energy that is already
            // above MaxEnergy is pulled down to it here.
            m_energy = Mathf.Min(m_energy + productionPerSecond * Time.deltaTime, MaxEnergy);
            m_producedPerSec += productionPerSecond;
        }
    }

    public bool ConsumeOneShot(float energyAmount)
    {
        // Clients get the same answer but leave energy to the server's updates.
        if (m_energy >= energyAmount)
        {
            if (NetworkServer.active)
                m_energy -= energyAmount;

            return true;
        }

        return false;
    }

    bool ConsumeEnergy(float consumptionPerSecond)
    {
        // This is all or nothing for the frame: 5 per second at a deltaTime of 0.02 needs 0.1
        // stored, otherwise nothing is drawn.
        var consumed = consumptionPerSecond * Time.deltaTime;
        if (m_energy >= consumed)
        {
            if (NetworkServer.active)
            {
                m_energy -= consumed;
                m_consumedPerSec += consumptionPerSecond;
            }

            return true;
        }

        return false;
    }

    public void Load(DataTrainRuntime data)
    {
        m_energy = data.Energy;
        // This goes through the property so that the loaded flag is marked for sending.
        AutoDeployModules = data.AutoDeployModules;
    }

    public void Save(DataTrainRuntime data)
    {
        data.Energy = Energy;
        data.AutoDeployModules = AutoDeployModules;
    }
}

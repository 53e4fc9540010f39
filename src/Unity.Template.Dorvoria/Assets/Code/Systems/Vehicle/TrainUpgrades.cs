using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

[InventoryHandler(typeof(IInventoryTransferHandler<TrainUpgrades>))]
public class TrainUpgrades : InventoryBase, IPersistentBehaviour<DataTrainUpgrades>
{
    [SerializeField, Tooltip("Categories of items which can be installed as upgrades")]
    [NotNull] private ItemCategory[] m_upgradeCategories = EmptyArray<ItemCategory>.Value;
    [SerializeField] private TrainCoreItemDefinition m_core = null;
    [SerializeField] private TrainEngineItemDefinition m_engine = null;
    [SerializeField] private TrainDrillItemDefinition m_drill = null;
    [SerializeField] private TrainTracksItemDefinition m_tracks = null;
    [SerializeField] private TrainHullItemDefinition m_hull = null;
    [SerializeField] private float m_radar = 50.0f;

    [SerializeField, NotNull, FormerlySerializedAs("m_serializedUpgrades")] private List<ItemDefinition> m_upgrades = new List<ItemDefinition>(8);
    [SerializeField] private NetworkBehaviour m_sync = null;
    [SerializeField] private TrainCrew m_crew = null;
    [SerializeField, NotNull] private GameObjectEvents m_events = null;

    private int m_version;
    private int m_passableMaterialAreaMask = -1;

    public override int Version => m_version;

    public GameObjectEvents Events => m_events;

    public TrainCrew Crew => m_crew;

    public TrainCoreItemDefinition Core
    {
        get => m_core;
        set
        {
            if (value != null)
            {
                m_core = value;
                OnUpgradeChanged(true);
            }
        }
    }

    public TrainEngineItemDefinition Engine
    {
        get => m_engine;
        set
        {
            if (value != null)
            {
                m_engine = value;
                OnUpgradeChanged(true);
            }
        }
    }

    public TrainDrillItemDefinition Drill
    {
        get => m_drill;
        set
        {
            if (value != null)
            {
                m_drill = value;
                OnUpgradeChanged(true);
            }
        }
    }

    public TrainTracksItemDefinition Tracks
    {
        get => m_tracks;
        set
        {
            if (value != null)
            {
                m_tracks = value;
                OnUpgradeChanged(true);
            }
        }
    }

    public TrainHullItemDefinition Hull
    {
        get => m_hull;
        set
        {
            if (value != null)
            {
                m_hull = value;
                OnUpgradeChanged(true);
            }
        }
    }

    public float Radar { get => m_radar; set => m_radar = value; }

    public ArrayReader<ItemCategory> UpgradeCategories { get => m_upgradeCategories; set => m_upgradeCategories = value.ToArray(); }

    public ListReader<ItemDefinition> Upgrades => m_upgrades;

    public int PassableMaterialAreaMask
    {
        get
        {
            if (m_passableMaterialAreaMask < 0)
            {
                RefreshUpgradeData();
            }

            return m_passableMaterialAreaMask;
        }
    }

    private void OnValidate()
    {
        if (gameObject.scene.IsValid()) // Note - defaults cannot be set when this object is not attached to a scene (prefab/hierarchy)
        {
            // Note - the scene drill upgrade must reference the prefab resource asset to avoid references to scene objects eerywhere.
            // This causes a subtle complication: if a prefab which must reference the drill (NetworkIdentity) references the upgrade,
            // it will also get a reference to the scene, preventing the train from being spawned during gameplay.
            // Solution: reimplementing a way to restart settings, specifically if upgrades are local and initialized from
            // the resource prefab items.
            EditorUtils.DelayCall(this, x =>
            {
                foreach (var upgrade in x.GetComponentsInChildren<DrillUpgrade>())
                {
                    upgrade.Editor_UpdateDrillPrefab();
                }
            });
        }
    }

    bool TrySetUpgrade<T>(ItemDefinition item, ref T slot) where T : ItemDefinition
    {
        if (item is T t)
        {
            slot = t;
            return true;
        }

        return false;
    }

    bool TrySetUpgrade<T>(T item, ref T slot) where T : ItemDefinition
    {
        if (item != null)
        {
            slot = item;
            return true;
        }

        return false;
    }

    private void OnUpgradeChanged(bool refreshData = false)
    {
        if (refreshData)
        {
            RefreshUpgradeData();
        }

        ++m_version;
        m_sync?.SetDirtyBit(uint.MaxValue);

        TrainUpgradesChanged.Raise(m_events);
    }

    public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
    {
        return m_crew != null && m_crew.CanUse(user);
    }

    public bool IsInstalled(ItemDefinition upgradeItem)
    {
        return m_core == upgradeItem
            || m_engine == upgradeItem
            || m_drill == upgradeItem
            || m_hull == upgradeItem
            || m_tracks == upgradeItem
            || m_upgrades.Contains(upgradeItem);
    }

    public bool IsInstalled(ArrayReader<ItemDefinition> upgrades)
    {
        foreach (var i in upgrades)
        {
            if (!IsInstalled(i))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Factories list the item unless it is an upgrade installed already or lower than the installed one.</summary>
    public bool IsVisible(ItemDefinition item) => !IsInstalled(item) && ValidateUpgrade(null, item);

    public override int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount)
        => GetAmount(item, maxRequiredAmount);

    public override int GetAmount(ItemDefinition item, int maxRequiredAmount)
        => IsInstalled(item) ? 1 : 0;

    public override int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace)
    {
        if (!ValidateUpgrade(null, item))
        {
            return 0;
        }

        if (item is TrainCoreItemDefinition
            || item is TrainEngineItemDefinition
            || item is TrainDrillItemDefinition
            || item is TrainTracksItemDefinition
            || item is TrainHullItemDefinition)
        {
            return 1;
        }

        if (m_upgradeCategories.Contains(item.Category) && !m_upgrades.Contains(item))
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Validates any number of upgrade contained in <paramref name="items"/>, multiplied by <paramref name="itemAmountMultiplier"/>,
    /// as if they were installed directly into the inventory.
    /// <para>
    /// NOTE: since train upgrades cannot stack, if more than one of the multiplied item
    /// is detected, validation will fail! As such, only multiplier values 0 and 1 are safe to use.
    /// </para>
    /// </summary>
    public bool CanAdd(InventoryUniqueList items, int itemAmountMultiplier = 1)
    {
        foreach (var item in items)
        {
            if (item.Amount * itemAmountMultiplier > 1)
            {
                return false;
            }

            if (!ValidateUpgrade(null, item.Item))
            {
                return false;
            }
        }

        return true;
    }

    public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex = 0)
    {
        if (!ValidateUpgrade(context, item))
        {
            return 0;
        }

        return AddImpl(item, amount);
    }

    /// <inheritdoc cref="CanAdd"/>
    public override bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1)
    {
        if (!CanAdd(items, amountMultiplier))
        {
            return false;
        }

        foreach (var item in items)
        {
            Add(context, item.Item, item.Stats, item.Amount * amountMultiplier, 0);
        }

        return true;
    }

    public override int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
    {
        // NOTE: unsafe and unused, but included for completeness
        return 0;
    }

    public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex)
    {
        // NOTE: unsafe and unused, but included for completeness
        return 0;
    }

    private int AddImpl(ItemDefinition item, int amount)
    {
        if (TrySetUpgrade(item, ref m_core)
            || TrySetUpgrade(item, ref m_engine)
            || TrySetUpgrade(item, ref m_drill)
            || TrySetUpgrade(item, ref m_tracks)
            || TrySetUpgrade(item, ref m_hull))
        {
            OnUpgradeChanged(refreshData: true);
            return 1;
        }

        if (m_upgradeCategories.Contains(item.Category) && !m_upgrades.Contains(item))
        {
            m_upgrades.Add(item);
            OnUpgradeChanged();
            return 1;
        }
        
        return 0;
    }

    public bool ValidateUpgrade(GameObject context, ItemDefinition item)
    {
        if (item == null)
        {
            return false;
        }

        if (item is TrainEngineItemDefinition engine && (Core == null || engine.MinimumCoreSlotCount > Core.SlotCount))
        {
            if (context != null)
            {
                HudNotifications.Add("CannotInstallEngineNoCore", engine.MinimumCoreSlotCount);
            }

            return false;
        }

        // Used for validating the values of new item 
        // is not smaller/larger than the installed upgrades

        if (!ValidateUpgrade(context, item, Core, s => s.SlotCount)
        || !ValidateUpgrade(context, item, Engine, s => s.MinimumCoreSlotCount)
        || !ValidateUpgrade(context, item, Drill, s => s.ArmorBonus)
        || !ValidateUpgrade(context, item, Hull, s => s.ArmorBonus)
        || !ValidateUpgrade(context, item, Tracks, s => s.UndergroundMovementSpeed))
        {
            return false;
        }

        return true;
    }

    private bool ValidateUpgrade<TUpgrade>(GameObject context, ItemDefinition newUpgradeItem, TUpgrade currentUpgrade, Func<TUpgrade, float> metricSelector)
        where TUpgrade : ItemDefinition
    {
        if (newUpgradeItem is TUpgrade newUpgrade && currentUpgrade != null)
        {
            var currentMetric = metricSelector(currentUpgrade);
            var newMetric = metricSelector(newUpgrade);
            if (newMetric <= currentMetric)
            {
                if (context != null)
                {
                    HudNotifications.Add("CannotInstallLowerUpgrade", currentUpgrade.Name, newUpgrade.Name);
                }

                return false;
            }
        }
        
        return true;
    }

    private void RefreshUpgradeData()
    {
        m_passableMaterialAreaMask = 0;
        if (m_drill != null)
        {
            foreach (var material in m_drill.Materials)
            {
                m_passableMaterialAreaMask |= (1 << material.NavMeshArea);
            }
        }
    }

    public bool Serialize(NetworkWriter writer, bool fullUpdate)
    {
        if (fullUpdate)
        {
            writer.WriteNullablePackedUInt((uint)m_upgrades.Count);

            writer.SerializeDefinition(m_core);
            writer.SerializeDefinition(m_engine);
            writer.SerializeDefinition(m_drill);
            writer.SerializeDefinition(m_tracks);
            writer.SerializeDefinition(m_hull);

            foreach (var item in m_upgrades)
            {
                writer.SerializeDefinition(item);
            }
        }
        else
        {
            writer.WriteNullablePackedUInt(null);
        }

        return true;
    }

    public void Deserialize(NetworkReader reader)
    {
        var count = reader.ReadNullablePackedUInt();
        if (count.HasValue)
        {
            m_upgrades.Clear();

            m_core = reader.DeserializeDefinition() as TrainCoreItemDefinition;
            m_engine = reader.DeserializeDefinition() as TrainEngineItemDefinition;
            m_drill = reader.DeserializeDefinition() as TrainDrillItemDefinition;
            m_tracks = reader.DeserializeDefinition() as TrainTracksItemDefinition;
            m_hull = reader.DeserializeDefinition() as TrainHullItemDefinition;

            for (int i = 0; i < count.Value; ++i)
            {
                m_upgrades.Add(reader.DeserializeDefinition() as ItemDefinition);
            }

            ++m_version;
            RefreshUpgradeData();

            TrainUpgradesChanged.Raise(m_events);
        }
    }

    void IPersistentBehaviourBase<DataTrainUpgrades>.Save(DataTrainUpgrades data)
    {
        data.Core = Core;
        data.Engine = Engine;
        data.Drill = Drill;
        data.Hull = Hull;
        data.Tracks = Tracks;
        data.Upgrades = ((IReadOnlyList<ItemDefinition>)Upgrades).ToArray();
    }

    void IPersistentBehaviour<DataTrainUpgrades>.Load(DataTrainUpgrades data)
    {
        TrySetUpgrade(data.Core, ref m_core);
        TrySetUpgrade(data.Engine, ref m_engine);
        TrySetUpgrade(data.Drill, ref m_drill);
        TrySetUpgrade(data.Hull, ref m_hull);
        TrySetUpgrade(data.Tracks, ref m_tracks);

        m_upgrades.Clear();
        foreach (var item in data.Upgrades)
        {
            if (item != null)
            {
                m_upgrades.Add(item);
            }
        }

        OnUpgradeChanged(refreshData: true);
    }

#if PLAY_INFO
    [Display("Passable materials", 124)]
    protected string DebugPassableMaterials => m_drill != null
        ? m_drill.Materials.Select(s => s.name).OrderBy(s => s).JoinStringOrDefault(", ", string.Empty) : string.Empty;
#endif
}

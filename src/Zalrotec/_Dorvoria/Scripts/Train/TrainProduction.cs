/*
 * Keeps one production group per factory type for a train, along with sets of registered producers
 * and production queues. Each group's point totals start from a default read from the train's
 * current core upgrade and grow as modules register as active. Each frame, callers ask a group for
 * points through AllocateProductionPoints. It splits the group's active points in proportion to
 * each caller's weight, dividing by the total weight requested in the previous frame. IsQueued
 * scans every entry of every registered queue, and the extension class reports whether a group
 * holds a module built from a given item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static TrainCoreItemDefinition;

public class TrainProduction : MonoBehaviour
{
    public ArrayReader<RecipeCategory> DefaultCategories
    {
        get { return m_upgrades.Core.ProductionCapabilities; }
    }

    public ArrayReader<GroupInfo> Groups
    {
        get { return m_groups; }
    }

    [DisplayPlay]
    private DictionaryEnumerable<FactoryType, string> ProductionPoints
    {
        // Shows each group as "active / deployed" points, keyed by factory type.
        get { return m_groups.Select(s => new KeyValuePair<FactoryType, string>(s.FactoryType, $"{s.ActivePoints} / {s.DeployedPoints}")).ToDictionaryEnumerable(); }
    }

    [DisplayPlay]
    private IDictionary<FactoryType, int> CorePoints
    {
        // ToDictionary throws on a repeated factory type. GetOrCreate adds a group only when none
        // exists for that type, so groups it creates keep the keys unique.
        get { return m_groups.ToDictionary(s => s.FactoryType, s => s.GetDefaultPoints()); }
    }

    [Display]
    private IDictionary<string, Dictionary<ProductionModule, int>> ProductionModules
    {
        // Keyed by the factory type's name; each inner map lists the active modules with their own
        // Points.
        get { return m_groups.ToDictionary(s => s.FactoryType.name, s => s.ActiveModules.ToDictionary(a =>a , b => b.Points)); }
    }

    [Display]
    public HashSetReader<IProductionQueue> ProductionQueues
    {
        get { return m_productionQueues; }
    }

    public HashSetReader<Producer> Producers
    {
        get { return m_producers; }
    }

    [NotNull]
    [SerializeField]
    private TrainUpgrades m_upgrades = default;
    [SerializeField]
    private GroupInfo[] m_groups = EmptyArray<GroupInfo>.Value;

    private HashSet<IProductionQueue> m_productionQueues = new();
    private HashSet<Producer> m_producers = new();


    private void Reset()
    {
        // Unity calls Reset in the editor when the component is added or reset, so this fills
        // m_upgrades from a TrainUpgrades on the same GameObject when there is one.
        TryGetComponent(out m_upgrades);
    }

    public void RegisterProducer(Producer producer)
    {
        m_producers.Add(producer);
    }

    public void UnregisterProducer(Producer producer)
    {
        m_producers.Remove(producer);
    }

    public void RegisterQueue(IProductionQueue queue)
    {
        m_productionQueues.Add(queue);
    }

    public void UnregisterQueue(IProductionQueue queue)
    {
        m_productionQueues.Remove(queue);
    }

    public bool IsQueued(Recipe recipe)
    {
        var productionQueues = m_productionQueues;

        foreach (var productionQueue in productionQueues)
        {
            var queueSize = productionQueue.QueueSize;

            for (var i = 0; i < queueSize; i++)
            {
                RecipeAmount entry = productionQueue[i];

                // An entry counts only when its amount is positive, so zero-amount entries left in
                // a queue are ignored.
                if (entry.Recipe == recipe && entry.Amount > 0)
                    return true;
            }
        }

        return false;
    }

    public bool IsQueued(ItemDefinition item)
    {
        var productionQueues = m_productionQueues;

        foreach (var productionQueue in productionQueues)
        {
            var queueSize = productionQueue.QueueSize;

            for (var i = 0; i < queueSize; i++)
            {
                RecipeAmount entry = productionQueue[i];

                // Here an entry counts for any nonzero amount, and entries without a recipe are
                // skipped before their output item is read.
                if (entry.Recipe != null && entry.Recipe.Output.Item == item && entry.Amount != 0)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches linearly by factory type. When nothing matches, it builds a new group bound to
    /// m_upgrades and replaces m_groups with a longer array ending in it, so later calls return
    /// that same instance.
    /// </summary>
    public GroupInfo GetOrCreate(FactoryType factoryType)
    {
        foreach (GroupInfo group in m_groups)
        {
            if (group.FactoryType == factoryType)
                return group;
        }

        GroupInfo newGroup = new GroupInfo(m_upgrades, factoryType);

        m_groups = m_groups.Append(newGroup);

        return newGroup;
    }

    public class GroupInfo
    {
        public FactoryType FactoryType
        {
            get { return m_factoryType; }
        }

        /// <summary>
        /// Deployed adds the full Points of every active module, while ActivePoints adds the
        /// activePoints amounts passed at registration.
        /// </summary>
        public int DeployedPoints
        {
            get { return GetDefaultPoints() + m_deployedPoints; }
        }

        public int ActivePoints
        {
            get { return GetDefaultPoints() + m_activePoints; }
        }

        public bool IsProducing
        {
            get
            {
                // UpdateFrame runs first so that on a new frame this frame's weight rolls into the
                // last-frame value. The group counts as producing if anyone asked for points last
                // frame or already this frame.
                UpdateFrame();

                return m_lastFrameTotalWeight > 0.0f || m_totalWeight > 0.0f;
            }
        }

        public HashSetReader<ProductionModule> ActiveModules
        {
            get { return m_activeModules; }
        }

        public HashSetReader<ProductionModule> Modules
        {
            get { return m_modules; }
        }

        private HashSet<ProductionModule> m_modules = new HashSet<ProductionModule>();
        private HashSet<ProductionModule> m_activeModules = new HashSet<ProductionModule>();

        private TrainUpgrades m_upgrades;
        /// <summary>
        /// Cached core reference that GetDefaultPoints compares against to decide when to refresh
        /// m_defaultPoints.
        /// </summary>
        private TrainCoreItemDefinition m_lastKnownCoreUpgrade;

        private FactoryType m_factoryType;

        private int m_defaultPoints;
        private int m_deployedPoints;
        private int m_activePoints;

        /// <summary>
        /// m_tick is the frame number of the last reset. m_totalWeight sums this frame's requested
        /// weights, and m_lastFrameTotalWeight keeps the previous frame's sum, which serves as the
        /// divisor.
        /// </summary>
        private int m_tick = 0;
        private float m_totalWeight;
        private float m_lastFrameTotalWeight;

        /// <summary>
        /// Points not yet handed out this frame; reset to ActivePoints on each new frame.
        /// </summary>
        private float m_availablePoints;

        public GroupInfo(TrainUpgrades upgrades, FactoryType factoryType)
        {
            m_upgrades = upgrades;
            m_factoryType = factoryType;
        }

        public int GetDefaultPoints()
        {
            // Recomputes only when the core reference differs from the cached one. Because the
            // cache starts null, the first call with a core set reads the core's points.
            if (m_lastKnownCoreUpgrade != m_upgrades.Core)
            {
                m_lastKnownCoreUpgrade = m_upgrades.Core;
                m_defaultPoints = m_upgrades.Core.GetProductionPoints(m_factoryType);
            }

            return m_defaultPoints;
        }

        public void RegisterActive(ProductionModule module, int activePoints)
        {
            // Totals change only when the module was not already active, so a repeated call does
            // not double count. UnregisterActive must receive the same activePoints value, because
            // only the module is stored.
            if (m_activeModules.Add(module))
            {
                m_deployedPoints += module.Points;
                m_activePoints += activePoints;
            }
        }

        public void UnregisterActive(ProductionModule module, int activePoints)
        {
            if (m_activeModules.Remove(module))
            {
                m_deployedPoints -= module.Points;
                m_activePoints -= activePoints;
            }
        }

        public void Register(ProductionModule module)
        {
            m_modules.Add(module);
        }

        public void Unregister(ProductionModule module)
        {
            m_modules.Remove(module);
        }

        public float AllocateProductionPoints(float weight)
        {
            UpdateFrame();

            m_totalWeight += weight;

            // With no weight recorded last frame, as on the first frame a caller asks, nothing is
            // handed out. The weight still counts toward next frame's divisor.
            if (m_lastFrameTotalWeight > 0.0f)
            {
                // Example: with ActivePoints 10, last frame's total weight 4 and weight 1, this
                // gives min(2.5, 10) = 2.5 and leaves 7.5. If more weight is asked for this frame
                // than last, the m_availablePoints cap keeps the total handed out within
                // ActivePoints.
                float points = Math.Min(ActivePoints * weight / m_lastFrameTotalWeight, m_availablePoints);
                m_availablePoints -= points;
                return points;
            }

            return 0.0f;
        }

        private void UpdateFrame()
        {
            // Resets at most once per frame number, whichever caller arrives first.
            if (Time.frameCount != m_tick)
            {
                m_lastFrameTotalWeight = m_totalWeight;
                m_totalWeight = 0;
                m_availablePoints = ActivePoints;
                m_tick = Time.frameCount;
            }
        }
    }
}

public static class TrainProductionExtensions
{
    public static bool HasActiveModule(this TrainProduction.GroupInfo group, ItemDefinition moduleItem)
    {
        return group.ActiveModules.Contains(moduleItem);
    }

    public static bool HasModule(this TrainProduction.GroupInfo group, ItemDefinition moduleItem)
    {
        return group.Modules.Contains(moduleItem);
    }

    private static bool Contains(this HashSetReader<ProductionModule> moduleSet, ItemDefinition moduleItem)
    {
        // Linear scan that matches modules by their item object's item definition; both
        // HasActiveModule and HasModule use it.
        foreach (ProductionModule module in moduleSet)
        {
            if (module.ItemObject.Item == moduleItem)
                return true;
        }

        return false;
    }
}

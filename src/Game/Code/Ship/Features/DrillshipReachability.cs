/*
 * This caches the quest cell nodes and deposits a drillship can reach with its installed core,
 * engine, drill, tracks, hull and extra upgrades. It also keeps a static set that is reachable
 * with no upgrades at all. Both caches rebuild lazily on property access, only when their source
 * versions have changed. ConstructCache fills either cache as the union of the areas of every
 * reachable group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DrillshipReachability : MonoBehaviour
{
    /// <summary>
    /// These start at -1 so that the first access rebuilds, unless a source version is also -1.
    /// </summary>
    private int m_upgradesVersion = -1;
    private int m_reachabilityVersion = -1;

    [NotNull, SerializeField]
    private TrainUpgrades m_upgrades;

    private HashSet<CellNode> m_reachableNodes;
    private HashSet<DepositLocationSurface> m_reachableDeposits;

    private static int m_staticReachabilityVersion = -1;
    private static HashSet<CellNode> m_alwaysReachableNodes = new HashSet<CellNode>(32);
    private static HashSet<DepositLocationSurface> m_alwaysReachableDeposits = new HashSet<DepositLocationSurface>(128);

    public HashSetReader<CellNode> ReachableNodes
    {
        get
        {
            UpdateCache();
            return m_reachableNodes;
        }
    }

    public HashSetReader<DepositLocationSurface> ReachableDeposits
    {
        get
        {
            UpdateCache();
            return m_reachableDeposits;
        }
    }

    private static List<ItemDefinition> m_tmpInstalledUpgrades = new List<ItemDefinition>(16);

    private void UpdateCache()
    {
        // Both the upgrade version and the quest reachability version must match to skip the
        // rebuild. A change in either one triggers a full rebuild.
        if (m_upgrades.Version == m_upgradesVersion && m_reachabilityVersion == QuestReachability.Instance.Version)
        {
            return;
        }

        // The two sets are allocated together on the first rebuild and reused afterwards.
        if (m_reachableNodes == null)
        {
            m_reachableNodes = new HashSet<CellNode>(32);
            m_reachableDeposits = new HashSet<DepositLocationSurface>(128);
        }

        // This list is static, so all instances share it as scratch space during a rebuild.
        using (m_tmpInstalledUpgrades.Temporary())
        {
            m_tmpInstalledUpgrades.Add(m_upgrades.Core);
            m_tmpInstalledUpgrades.Add(m_upgrades.Engine);
            m_tmpInstalledUpgrades.Add(m_upgrades.Drill);
            m_tmpInstalledUpgrades.Add(m_upgrades.Tracks);
            m_tmpInstalledUpgrades.Add(m_upgrades.Hull);
            m_tmpInstalledUpgrades.AddRange(m_upgrades.Upgrades.GetEnumerator());

            ConstructCache(m_tmpInstalledUpgrades, m_reachableNodes, m_reachableDeposits);
        }

        // The versions are recorded only after the cache has been rebuilt.
        m_upgradesVersion = m_upgrades.Version;
        m_reachabilityVersion = QuestReachability.Instance.Version;
    }

    static DrillshipReachability()
    {
        // The static constructor subscribes only once, so every game load invalidates the shared
        // static cache.
        GameSceneHelper.OnGameLoaded += OnGameLoaded;
    }

    private static void OnGameLoaded(Scene obj)
    {
        // Resetting this to -1 forces a rebuild on the next access, even if QuestReachability
        // reports the same version number as before the load.
        m_staticReachabilityVersion = -1;
    }

    private static void UpdateStaticCache()
    {
        if (m_staticReachabilityVersion == QuestReachability.Instance.Version)
        {
            return;
        }

        // Passing an empty upgrade list keeps only the groups that are reachable without any
        // upgrades.
        ConstructCache(ListReader<ItemDefinition>.Empty, m_alwaysReachableNodes, m_alwaysReachableDeposits);

        m_staticReachabilityVersion = QuestReachability.Instance.Version;
    }

    private static void ConstructCache(ListReader<ItemDefinition> upgradeItems, HashSet<CellNode> reachableNodes, HashSet<DepositLocationSurface> reachableDeposits)
    {
        // The target sets are reused, so clearing them first makes each rebuild replace their
        // contents completely. Nodes and deposits shared by several areas are stored once.
        reachableNodes.Clear();
        reachableDeposits.Clear();

        foreach (QuestReachabilityGroup group in QuestReachability.Instance.Groups)
        {
            if (group.IsReachable(upgradeItems))
            {
                foreach (QuestArea area in group.Areas)
                {
                    foreach (CellNode node in area.CellNodeLookup)
                    {
                        reachableNodes.Add(node);
                    }

                    foreach (DepositLocationSurface deposit in area.DepositLookup)
                    {
                        reachableDeposits.Add(deposit);
                    }
                }
            }
        }
    }

    /// <summary>
    /// These are read-only views of the shared static sets, and their contents change whenever the
    /// static cache rebuilds.
    /// </summary>
    public static HashSetReader<CellNode> AlwaysReachableNodes
    {
        get
        {
            UpdateStaticCache();
            return m_alwaysReachableNodes;
        }
    }

    public static HashSetReader<DepositLocationSurface> AlwaysReachableDeposits
    {
        get
        {
            UpdateStaticCache();
            return m_alwaysReachableDeposits;
        }
    }
}

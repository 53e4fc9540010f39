/*
 * Component listing quest areas and the upgrade groups that must be satisfied for them to count as
 * reachable. IsReachable succeeds only while the component is active and enabled and the given
 * items intersect every upgrade group. A version counter is bumped on each enable and disable, so
 * the parent's summed version changes.
 */
using System;
using System.Linq;
using UnityEngine;

public class QuestReachabilityGroup : MonoBehaviour
{
    [Serializable]
    public struct UpgradeGroup
    {
        [NotNull]
        public ItemDefinition[] Upgrades;
    }

    [SerializeField]
    [Tooltip("Upgrades that need to be installed in order for the defined areas to be reachable. At least one upgrade from each group must be installed.")]
    private UpgradeGroup[] m_upgrades = EmptyArray<UpgradeGroup>.Value;

    [NotNull]
    [SerializeField]
    [Tooltip("Which QuestAreas should be reachable according to this component's data")]
    private QuestArea[] m_areas = EmptyArray<QuestArea>.Value;

    private int m_version;

    public int Version => m_version;

    public ArrayReader<QuestArea> Areas => m_areas;

    [Validate("Cell Nodes must not be present multiple times inside areas in the Areas array")]
    protected bool AreasContainDistinctNodes => (from a in m_areas
        where a != null
        select a).SelectMany((QuestArea a) => a.CellNodeLookup).HasUniqueElements();

    private void OnEnable()
    {
        m_version++;
    }

    private void OnDisable()
    {
        m_version++;
    }

    public bool IsReachable(ListReader<ItemDefinition> upgradeItems)
    {
        if (!base.isActiveAndEnabled)
        {
            return false;
        }
        // With no upgrade groups the loop is skipped, and any active component counts as
        // reachable.
        foreach (UpgradeGroup group in m_upgrades)
        {
            if (!upgradeItems.Intersects(group.Upgrades))
            {
                return false;
            }
        }
        return true;
    }
}

/*
 * Reports a train's five fixed parts and every installed upgrade to ItemMemory, rescanning only
 * when the upgrades Version changes. Unlike KnownItemsSource, it registers for scanning whenever
 * it is enabled, with no team check.
 */
using UnityEngine;

public class KnownItemsTrainUpgrades : MonoBehaviour, IKnownItemsSource
{
    [NotNull] [SerializeField] private TrainUpgrades m_upgrades;

    /// <summary>
    /// The extra 5 counts the Core, Engine, Drill, Tracks and Hull entries that Scan adds besides
    /// the upgrade list.
    /// </summary>
    public int SlotCount => m_upgrades.Upgrades.Count + 5;

    private void Reset()
    {
        TryGetComponent(out m_upgrades);
    }

    private void OnEnable()
    {
        TrackingHandler<IKnownItemsSource>.AddInstance(this);
    }

    private void OnDisable()
    {
        TrackingHandler<IKnownItemsSource>.RemoveInstance(this);
    }

    public void Scan(ItemMemory memory)
    {
        if (m_version != m_upgrades.Version)
        {
            m_version = m_upgrades.Version;

            memory.AddKnownItem(m_upgrades.Core);
            memory.AddKnownItem(m_upgrades.Engine);
            memory.AddKnownItem(m_upgrades.Drill);
            memory.AddKnownItem(m_upgrades.Tracks);
            memory.AddKnownItem(m_upgrades.Hull);

            foreach (var upgrade in m_upgrades.Upgrades)
            {
                memory.AddKnownItem(upgrade);
            }
        }
    }

    private int m_version = -1;
}

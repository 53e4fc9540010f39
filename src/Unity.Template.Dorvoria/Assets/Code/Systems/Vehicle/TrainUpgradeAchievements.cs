/*
 * Grants segment-count achievements to the train's crew whenever its upgrades change, and once on
 * each enable to reflect the current state.
 */
using UnityEngine;

public class TrainUpgradeAchievements : MonoBehaviour
{
    [SerializeField, NotNull] private TrainUpgrades m_upgrades;
    [SerializeField, NotNull] private TrainCrew m_crew;
    [SerializeField, NotNull] private GameObjectEvents m_events;

    private EventSubscriber<TrainUpgradesChanged> m_upgradesChanged;

    private void OnEnable()
    {
        // Initialised only the first time, so re-enabling reuses the same handler.
        if (m_upgradesChanged.Handler == null)
        {
            m_upgradesChanged.Init(m_events, OnUpgradesChanged);
        }

        m_upgradesChanged.Subscribe();
        OnUpgradesChanged(default);
    }

    private void OnDisable()
    {
        m_upgradesChanged.Unsubscribe();
    }

    private void OnUpgradesChanged(TrainUpgradesChanged eventArgs)
    {
        // Only the highest tier reached is set per call: four or more segments sets Segments4, two
        // or three sets Segments2.
        if (m_upgrades.Engine.SegmentCount >= 4)
        {
            Achievements.Segments4.SetCompleted(m_crew);
        }
        else if (m_upgrades.Engine.SegmentCount >= 2)
        {
            Achievements.Segments2.SetCompleted(m_crew);
        }
    }
}

/*
 * Keeps the train's wagon count and its engine upgrade in step. When the upgrades change, the
 * component adds wagons until the engine's segment count is reached. It handles this on the server
 * through a subscribed event, and on every instance once at Start. While the train is deploying or
 * packing, it first resets the train to a surface or underground state, refreshes every zone
 * detector, and restores the deploy state afterwards. Before wagons are added, trail objects under
 * the train's location are destroyed. When child changes leave more wagons than the engine allows,
 * the engine definition is replaced with one chosen from the wagon count.
 */
using UnityEngine;
using UnityEngine.Networking;

[DefaultExecutionOrder(1)]
public class TrainUpgradeSegments : MonoBehaviour
{
    [SerializeField, NotNull]
    private TrainWagons m_wagons = null;

    [SerializeField, NotNull]
    private GameObjectEvents m_events = null;

    private EventSubscriber<TrainUpgradesChanged> m_upgradesChanged;

    private void Awake()
    {
        // The handler is bound on every instance, but only the server subscribes, so clients reach
        // OnUpgradesChanged only through Start.
        m_upgradesChanged.Init(m_events, OnUpgradesChanged);
        if (NetworkServer.active)
        {
            m_upgradesChanged.Subscribe();
        }
    }

    private void OnDestroy()
    {
        m_upgradesChanged.Unsubscribe();
    }

    private void Start()
    {
        // The event argument is ignored by the handler, so a default value is enough to bring the
        // wagons in line with the initial upgrade.
        OnUpgradesChanged(default);
    }

    private void OnTransformChildrenChanged()
    {
        UpgradeEngine();
    }

    private void OnUpgradesChanged(TrainUpgradesChanged eventArgs)
    {
        // Example: with 2 wagons and an engine of 4 segments while deploying, the train is reset
        // to Surface, gets 2 more wagons, and is then put back into Deploy.
        if (m_wagons.WagonCount < m_wagons.Train.Upgrades.Engine.SegmentCount)
        {
            if (m_wagons.Train.State == TrainState.Deploy)
            {
                InstallSegmentsInState(TrainState.Surface, TrainState.Deploy);
            }
            else if (m_wagons.Train.State == TrainState.Pack)
            {
                InstallSegmentsInState(TrainState.Underground);
            }
            else
            {
                InstallSegments();
            }
        }
        else if (m_wagons.WagonCount > m_wagons.Train.Upgrades.Engine.SegmentCount)
        {
            UpgradeEngine();
        }
    }

    /// <summary>
    /// A restoreState equal to default(TrainState) means no restore, so the train stays in the
    /// given state.
    /// </summary>
    private void InstallSegmentsInState(TrainState state, TrainState restoreState = default)
    {
        m_wagons.Train.ResetState(state, false, 0);

        // Zone detectors are refreshed after the state reset and before wagons are added.
        foreach (var zoneDetector in FindObjectsByType<ZoneDetector>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            zoneDetector.RefreshZones();
        }

        InstallSegments();

        if (restoreState != default)
        {
            m_wagons.Train.ResetState(restoreState, true, 0);
        }
    }

    private void InstallSegments()
    {
        // Trail cleanup only happens when there is more than one wagon.
        if (m_wagons.WagonCount > 1)
        {
            RemoveLastSegmentSoil();
        }

        while (m_wagons.WagonCount < m_wagons.Train.Upgrades.Engine.SegmentCount)
        {
            m_wagons.AddWagon();
        }
    }

    private void RemoveLastSegmentSoil()
    {
        if (m_wagons.Train.Location != null)
        {
            var lastSegment = m_wagons[m_wagons.WagonCount - 1].Wagon;
            // Example: with the front coupler at (0,0,4) and the rear tracks at (0,0,0), the
            // center is (0,0,2) and the squared range is 4, which is a radius of 2.
            var lastSegmentCenter = (lastSegment.FrontCoupler.position + lastSegment.RearTracks.position) * 0.5f;
            float lastSegmentRange = Vector3.SqrMagnitude((lastSegment.FrontCoupler.position - lastSegment.RearTracks.position) * 0.5f);
            bool surfaceMode = m_wagons.Train.State == TrainState.Surface;

            var soilHolder = m_wagons.Train.Location.transform;
            for (int i = soilHolder.childCount - 1; i >= 0; --i)
            {
                if (soilHolder.GetChild(i).TryGetComponentSafe(out TrainTrail trail))
                {
                    // On the surface every trail child is destroyed. Otherwise only trails inside
                    // the last wagon's half-length radius are removed.
                    if (surfaceMode || (trail.transform.position - lastSegmentCenter).sqrMagnitude < lastSegmentRange)
                        Destroy(trail.gameObject);
                }
            }
        }
    }

    private void UpgradeEngine()
    {
        // This only acts when the wagons outnumber the engine's segments. A count at or below the
        // limit keeps the current engine.
        if (m_wagons.Train.Upgrades.Engine.SegmentCount < m_wagons.WagonCount)
        {
            var newDefinition = FindUpgrade(m_wagons.WagonCount);
            if (m_wagons.Train.Upgrades.Engine != newDefinition)
            {
                m_wagons.Train.Upgrades.Engine = newDefinition;
            }
        }
    }

    /// <summary>
    /// Returns the upgrade whose SegmentCount equals segmentCount. If none matches, it returns the
    /// one with the highest SegmentCount, or null for an empty list. Example: for counts 2, 4 and 6
    /// and a request of 5, the result is 6.
    /// </summary>
    private TrainEngineItemDefinition FindUpgrade(int segmentCount)
    {
        TrainEngineItemDefinition lastDefinition = null;
        foreach (var upgrade in m_wagons.Definition.SegmentUpgrades)
        {
            if (upgrade.SegmentCount == segmentCount)
            {
                return upgrade;
            }
            else if (lastDefinition == null || upgrade.SegmentCount > lastDefinition.SegmentCount)
            {
                lastDefinition = upgrade;
            }
        }

        return lastDefinition;
    }

    [Button(ButtonSpacing.After)]
    private void AddSegment()
    {
        if (m_wagons.WagonCount > 1)
        {
            RemoveLastSegmentSoil();
        }

        m_wagons.AddWagon();
    }
}

/*
 * Places a map marker at the object's position. The island level comes from the detector's primary
 * zone, falling back to an exterior zone found when the marker is enabled.
 */
using UnityEngine;

public class DynamicMapMarker : MapMarkerBase
{
    [NotNull]
    [SerializeField]
    private ZoneDetectorBase m_zoneDetector;

    private Zone m_exteriorZone;

    public ZoneDetectorBase Detector
    {
        get => m_zoneDetector;
        set => m_zoneDetector = value;
    }

    protected override void OnEnable()
    {
        // Removing the interior zone layer from the mask makes the fallback the outdoor zone at
        // this spot. It is looked up once per enable, so it does not follow later moves.
        int zoneMask = Layers.MaskZones & ~Layers.InteriorZone;

        m_exteriorZone = Zone.GetZone(transform.position, zoneMask);
        base.OnEnable();
    }

    protected override void GetPlacement(out Vector3 position, out int islandLevel)
    {
        position = transform.position;
        islandLevel = Island.Current.Levels.GetIslandLevel(GetActiveZone());
    }

    private Zone GetActiveZone()
    {
        Zone zone = m_zoneDetector.PrimaryZone;

        if (zone == null)
        {
            zone = m_exteriorZone;
        }

        return zone;
    }
}

/*
 * Base for components that react to a ZoneDetectorBase. While enabled, it is registered as a
 * listener on the detector. On enable it replays the detector's current state, and on disable the
 * reverse, so subclasses get balanced enter and leave calls even when toggled inside a zone.
 */
using UnityEngine;

public abstract class ZoneBehaviour : MonoBehaviour
{
    /*  PROPERTIES    */

    public ZoneDetectorBase ZoneDetector => m_zoneDetector;
    
    public Zone PrimaryZone => m_zoneDetector.PrimaryZone;
    public ListReader<Zone> ActiveZones => m_zoneDetector.ActiveZones;
    /// <summary>
    /// Static view of every tracked Zone, not just this detector's zones.
    /// </summary>
    public static OrderedHashSet<Zone>.Reader AllZones => Zone.Instances;

    /*  ATTRIBUTES    */
    
    [SerializeField, NotNull] private ZoneDetectorBase m_zoneDetector = null;
    
    /*  UNITY MESSAGE METHODS    */
    
    public abstract void OnZoneEnter(Zone zone);
    public abstract void OnZoneLeave(Zone zone);
    public abstract void OnPrimaryZoneChanged(Zone oldZone, Zone newZone);
    public abstract void OnActiveZonesChanged(ListReader<Zone> activeZones);

    protected virtual void OnEnable()
    {
        // Self
        m_zoneDetector.AddListener(this);
        
        // Notify new state
        if (m_zoneDetector.ActiveZones.Count > 0)
        {
            // Replay order: an enter call for each zone, then the full list, then the primary
            // change from null.
            foreach (var zone in m_zoneDetector.ActiveZones)
                OnZoneEnter(zone);

            OnActiveZonesChanged(m_zoneDetector.ActiveZones);

            if (m_zoneDetector.PrimaryZone != null)
                OnPrimaryZoneChanged(null, m_zoneDetector.PrimaryZone);
        }
    }

    protected virtual void OnDisable()
    {
        // Self
        m_zoneDetector.RemoveListener(this);
        
        // Notify new state
        if (m_zoneDetector.ActiveZones.Count > 0)
        {
            // Mirrors enable with leave calls, an empty list, and the primary change to null; the
            // detector itself keeps its zones.
            foreach (var zone in m_zoneDetector.ActiveZones)
                OnZoneLeave(zone);

            OnActiveZonesChanged(ListReader<Zone>.Empty);

            if (m_zoneDetector.PrimaryZone != null)
                OnPrimaryZoneChanged(m_zoneDetector.PrimaryZone, null);
        }
    }

    /*  METHODS    */

    public bool IsActive(Zone zone) => m_zoneDetector.IsActive(zone);
}

/*
 * Activates a zone's ZoneObjects when the detector enters a zone whose layers overlap the
 * configured mask, and deactivates them on leave; other zones and primary or list changes are
 * ignored.
 */
using System;
using UnityEngine;

public class ZoneObjectListener : ZoneBehaviour
{
    /*  ATTRIBUTES    */
    
    [SerializeField, Tooltip("Which zones should the listener react to")]
    private LayerMask m_zone = 0;
    
    /*  METHODS    */

    public override void OnActiveZonesChanged(ListReader<Zone> activeZones)
    {
    }

    public override void OnPrimaryZoneChanged(Zone oldZone, Zone newZone)
    {
    }

    public override void OnZoneEnter(Zone zone)
    {
        // One shared layer bit is enough; for example, a zone on two layers matches a mask that
        // holds either one.
        if ((zone.LayerMask & m_zone) != 0)
            EnableObjects(zone, true);
    }

    public override void OnZoneLeave(Zone zone)
    {
        if ((zone.LayerMask & m_zone) != 0)
            EnableObjects(zone, false);
    }

    private static void EnableObjects(Zone zone, bool enabled)
    {
        if (zone.TryGetComponentSafe<ZoneObjects>(out var objects))
        {
            UnityEngine.Extensions.SetActive((ReadOnlySpan<UnityEngine.Object>)objects.Objects, enabled);
        }
    }
}

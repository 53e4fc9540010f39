/*
 * Turns a zone's listed audio sources on when the detector enters that zone and off when it
 * leaves, and ignores primary and list changes.
 */
using UnityEngine;

public class ZoneAudioListener : ZoneBehaviour
{
    /*  METHODS    */
    
    public override void OnActiveZonesChanged(ListReader<Zone> activeZones)
    {
    }

    public override void OnPrimaryZoneChanged(Zone oldZone, Zone newZone)
    {
    }
    
    public override void OnZoneEnter(Zone zone) => EnableSources(zone, true);
    public override void OnZoneLeave(Zone zone) => EnableSources(zone, false);

    private static void EnableSources(Zone zone, bool enable)
    {
        // Zones without a ZoneAudioSources component are left unchanged.
        if (zone.TryGetComponentSafe<ZoneAudioSources>(out var sources))
        {
            foreach (var source in sources.Sources)
                source.enabled = enable;
        }
    }
}

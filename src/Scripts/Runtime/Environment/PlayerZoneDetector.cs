using UnityEngine;

public class PlayerZoneDetector : ZoneDetector
{
    /*  ATTRIBUTES    */
    
    [SerializeField, NotNull] private Health m_health = null;

    /*  METHODS    */
    
    protected override bool CanLeaveZone(Zone zone)
    {
        // Player cannot move to another zone while in vehicle
        // This prevents pronter issue in vehicle (bilboard)
        if (
            zone != null &&
            zone.isActiveAndEnabled &&
            m_health.IsDead == false &&
            zone.TryGetComponent(out PlayerZoneUnleavable _) &&
            IsLastZone(zone))
            return false;

        return true;
    }

    protected override bool CanEnterZone(Zone zone)
    {
        var crew = zone.transform.GetComponentInParent<TrainCrew>();

        // Player cannot enter zone owned by train crew
        return crew == null || !crew.IsAiOwned;
    }

    private bool IsLastZone(Zone zone)
    {
        foreach (var other in ActiveZones)
        {
            if (other != zone && (other.LayerMask & zone.LayerMask) == zone.LayerMask)
                return false;
        }

        return true;
    }
}

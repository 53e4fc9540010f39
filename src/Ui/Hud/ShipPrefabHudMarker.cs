/*
 * Prefab marker that adds zone checks to the base visibility. When the local player has a zone
 * detector, the marker shows only if the player's primary zone matches this ship's.
 */
using UnityEngine;
using UnityObjectEx = UnityEngine.UnityObjectExtensions;

public class ShipPrefabHudMarker : PrefabHudMarker
{
    [SerializeField, NotNull] private ZoneDetector m_drillshipZones;
    private PlayerZoneDetector m_playerZones;
    private TrainCrewMember m_trainCrewMemeber;
    private TrainWagons m_trainWagons;

    public override bool IsVisible(Vector3 source, out Vector3 position, out float priority)
    {
        if (!base.IsVisible(source, out position, out priority))
        {
            return false;
        }

        // Without a zone detector on the local player the base result stands.
        if (!Player.Local.TryCacheComponentSafe(ref m_playerZones))
        {
            return true;
        }

        if (m_playerZones.PrimaryZone != m_drillshipZones.PrimaryZone)
        {
            return false;
        }

        // Hides the marker while the local player is inside the wagons of the drillship they crew.
        if (Player.Local.TryCacheComponentSafe(ref m_trainCrewMemeber) && m_trainCrewMemeber.OwnedDrillship.TryCacheComponentSafe(ref m_trainWagons))
        {
            return !m_trainWagons.Contains(Player.Local.transform.position);
        }

        return true;
    }
}

/*
 * Decides whether the drillship's HUD marker shows, adding zone checks after the base visibility
 * test passes.
 */
using UnityEngine;

/// <summary>
/// Prefab hud marker for the drillship.
/// Not visible when player is inside it.
/// </summary>
public class CogShipHudMarker : PrefabHudMarker
{
    [SerializeField, NotNull]
    private ZoneDetector m_drillshipZones;

    private PlayerZoneDetector m_playerZones;

    public override bool IsVisible(Vector3 source, out Vector3 position, out float priority)
    {
        if (!base.IsVisible(source, out position, out priority))
        {
            return false;
        }

        // Without a zone detector on the local player the marker stays visible. In an interior
        // zone it is hidden; otherwise it shows only when player and drillship share a primary
        // zone.
        if (!Player.Local.TryCacheComponentSafe(ref m_playerZones))
        {
            return true;
        }

        if (m_playerZones.PrimaryZone != null && m_playerZones.PrimaryZone.LayerMask.Contains(Layers.InteriorZone))
        {
            return false;
        }

        return m_playerZones.PrimaryZone == m_drillshipZones.PrimaryZone;
    }
}

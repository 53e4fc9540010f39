/*
 * Puts a helper drone on both the HUD and the map, but registers only drones whose target team is
 * the player's. The drone's owner pushes positions through SetPosition, which moves the marker
 * only when the change is more than 0.01. Map data re-queries the island level only after the
 * drone has moved more than 5 units. On the HUD, the marker also requires the local player's
 * active tool to be the hand computer.
 */
using UnityEngine;

public class DroneMarkerBehaviour : PrefabHudMarker, IMapMarker
{
    [UnityEngine.SerializeField]
    private Vector2 m_mapSizeOverride = Vector2.zero;
    [NotNull]
    [SerializeField]
    private HelperDrone m_drone;
    [SerializeField]
    private bool m_mapEssential;

    private Vector3 m_position;
    private Vector3 m_lastPosition;
    private int m_islandLevel;
    private bool m_isRegistered;
    private ToolbarInput m_toolbarInput;

    public override Vector3 Position => m_position;

    MapMarkerData IMapMarker.Data
    {
        get
        {
            // Comparing squared lengths against 5 × 5 avoids a square root. The island level stays
            // 0 until the first move of more than 5 units from the origin.
            if (Vector3.SqrMagnitude(m_position - m_lastPosition) > 5f * 5f)
            {
                m_lastPosition = m_position;
                m_islandLevel = Island.Current.Levels.GetIslandLevel(m_position);
            }

            return new MapMarkerData(
                m_position,
                m_islandLevel,
                m_drone.HudIcon,
                m_drone.Item.Name,
                m_mapSizeOverride,
                true,
                m_mapEssential);
        }
    }

    private void Reset()
    {
        // Editor Reset fills the drone reference from the same object.
        TryGetComponent(out m_drone);
    }

    protected override void OnEnable()
    {
        if (m_drone.Target.Team.IsPlayer())
        {
            // The flag lets OnDisable undo only what was registered here; base.OnEnable is skipped
            // as well for drones that are not the player's.
            m_isRegistered = true;

            base.OnEnable();
            TrackingHandler<IMapMarker>.AddInstance(this);
        }
    }

    protected override void OnDisable()
    {
        if (m_isRegistered)
        {
            m_isRegistered = false;

            TrackingHandler<IMapMarker>.RemoveInstance(this);
            base.OnDisable();
        }
    }

    public override bool IsVisible(Vector3 source, out Vector3 position, out float priority)
    {
        // The checks short-circuit in order: the base visibility test, then the cached toolbar
        // lookup, then the tool comparison.
        return base.IsVisible(source, out position, out priority)
            && Player.Local.TryCacheComponentSafe(ref m_toolbarInput)
            && m_toolbarInput.Tools.ActiveToolItem == m_toolbarInput.HandComputerItem;
    }

    public void SetPosition(Vector3 position)
    {
        if (!m_position.NearEqual(position, 0.01f))
        {
            m_position = position;
            UpdatePosition();
        }
    }
}

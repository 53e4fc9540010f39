/*
 * Shows a landing site's ore deposits as a group of markers, one per ore with its yield, and
 * decides whether that group is visible. Initialize must be called with the map, the deposit cache
 * and the site position before UpdateVisibility or UpdateMarkers, since both read those fields.
 * The group is shown only when the drone UI reports mining drones, the cache has ores, and the
 * player's travel position lies within the configured distance. In hover-only mode it additionally
 * needs the pointer over this element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapOreInformationUi : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [NotNull, SerializeField]
    private HelperDroneMapUi m_droneUi;

    [SerializeField]
    private ItemCollection<(ItemDefinition, int), MapOreMarkerUi> m_oreMarkers;

    [NotNull, Tooltip("Parent of all ore markers. Will be toggled on hover or based on the number of ore types."), SerializeField]
    private GameObject m_oreMarkerParent;

    [SerializeField]
    private bool m_hoverOnly;

    private MapUi m_mapUi;
    private Vector2 m_landingSitePosition;
    private float m_visibilitySq;
    private bool m_pointerIn;
    private LandingSiteDepositCache m_deposits;

    private bool IsNearLocalPlayer => (m_mapUi.TravelPosition - m_landingSitePosition).sqrMagnitude <= m_visibilitySq;

    private void Awake()
    {
        // Stored squared so IsNearLocalPlayer can compare squared lengths without a square root.
        m_visibilitySq = MathUtil.Square(GlobalConfig<GameplayConfig>.Value.MapOreMarkerVisibilityDistance);
    }

    public void Initialize(MapUi mapUi, LandingSiteDepositCache deposits, Vector2 landingSitePosition)
    {
        m_mapUi = mapUi;
        m_deposits = deposits;
        m_landingSitePosition = landingSitePosition;
    }

    public void UpdateVisibility()
    {
        m_oreMarkerParent.SetActive(m_droneUi.HasMiningDrones && m_deposits != null && m_deposits.Ores.Length > 0 && (!m_hoverOnly || m_pointerIn) && IsNearLocalPlayer);
    }

    public void UpdateMarkers()
    {
        using var markers = m_oreMarkers.Clear();
        if (m_deposits != null)
        {
            // The loop is bounded by Yields, and Ores is indexed in parallel, so the two arrays
            // are expected to line up entry for entry.
            for (int i = 0; i < m_deposits.Yields.Length; i++)
            {
                m_oreMarkers.Add((m_deposits.Ores[i], m_deposits.Yields[i]));
            }
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        // Pointer events change the state only in hover-only mode; otherwise visibility ignores
        // the pointer.
        if (m_hoverOnly)
        {
            m_pointerIn = true;
            UpdateVisibility();
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (m_hoverOnly)
        {
            m_pointerIn = false;
            UpdateVisibility();
        }
    }
}

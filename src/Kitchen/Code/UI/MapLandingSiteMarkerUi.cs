/*
 * A single landing site marker on the map. SetData places it at the site's map-space position and
 * wires the travel target and ore information. UpdateVisibilityAndData, called each frame by the
 * owning list, hides it unless it is on the shown island level and revealed in map memory.
 */
using UnityEngine;

public class MapLandingSiteMarkerUi : ItemElement<LandingSite>
{
    [NotNull]
    [SerializeField]
    private TravelTargetUi m_travelTargetUi;

    [NotNull]
    [SerializeField]
    private MapUi m_mapUi;

    [NotNull]
    [SerializeField]
    private MapOreInformationUi m_oreInformationUi;

    private MapMemory m_memory;
    private LandingSite m_landingSite;
    private LandingSiteDepositCache m_deposits;

    private void Awake()
    {
        m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
    }

    public override void SetData(in LandingSite data)
    {
        m_landingSite = data;
        m_travelTargetUi.Target = data;
        ((RectTransform)transform).anchoredPosition = m_mapUi.WorldToMapSpace(data.transform.position);

        // Components are permanent
        data.TryCacheComponent(ref m_deposits);
        m_oreInformationUi.Initialize(m_mapUi, m_deposits, data.TravelPosition);
    }

    public void UpdateVisibilityAndData()
    {
        // Both checks must pass: the site's level must match the map's current level, and memory
        // must report its travel position as visible on the surface or underground.
        bool isVisible = m_landingSite.IslandLevel == m_mapUi.IslandLevel && m_memory.IsVisibleSurfaceOrUnderground(m_landingSite.IslandLevel, m_landingSite.TravelPosition);
        gameObject.SetActive(isVisible);

        if (isVisible)
        {
            m_oreInformationUi.UpdateMarkers();
            m_oreInformationUi.UpdateVisibility();
        }
    }
}

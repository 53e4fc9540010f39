/*
 * Places a helper drone at a clicked map point, converting the screen position to world space and
 * placing only on a surface map at a point the island's map memory marks visible. A right click
 * requests the alternative placement, and PlaceDroneAtCursor does the same from the current
 * pointer position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class HelperDroneMapPlacementUi : MonoBehaviour, IPointerDownHandler
{
    [SerializeField, NotNull] 
    private MapUi m_mapUi;

    [SerializeField, NotNull]
    private HelperDroneMapUi m_droneUi;

    private MapMemory m_memory;

    private void OnEnable()
    {
        // The map memory is looked up again on every enable, so it follows the current island.
        m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
    }

    public void PlaceDrone(Vector2 position, bool alternativePlacement)
    {
        Vector2 mousePosition = m_mapUi.ScreenToWorldSpace(position);

        if (m_mapUi.Surface && m_memory.IsVisible(m_mapUi.IslandLevel, true, mousePosition))
        {
            m_droneUi.TryPlaceDrone(mousePosition, m_mapUi.IslandLevel, alternativePlacement);
        }
    }

    public void PlaceDroneAtCursor(bool alternativePlacement)
    {
        PlaceDrone(Pointer.current.position.ReadValue(), alternativePlacement);
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        PlaceDrone(eventData.position, eventData.button == PointerEventData.InputButton.Right);
    }
}

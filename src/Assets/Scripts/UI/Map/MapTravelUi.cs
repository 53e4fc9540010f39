/*
 * Keeps the map centred on the train each frame. It rotates the drillship icon to the travel
 * heading and pans the map so the train's position sits at the map root's origin. It also switches
 * the map's level and surface view to match the train. Without a train from the UI context the
 * icon is hidden; the train is looked up lazily and cleared on disable.
 */
using UnityEngine;

public class MapTravelUi : MonoBehaviour
{
    [NotNull, SerializeField]
    private MapUi m_mapUi;

    [NotNull, SerializeField]
    private RectTransform m_drillship;

    private UiContext m_context;
    private Train m_train;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void OnDisable()
    {
        m_train = null;
    }

    private void Update()
    {
        if (m_train == null && m_context.Context != null)
        {
            m_train = m_context.Context.GetComponentInParent<Train>();
        }

        if (m_train != null)
        {
            m_drillship.gameObject.SetActive(true);

            // SignedAngle from up: a heading of (1,0) gives -90 degrees, turning the icon
            // clockwise to face +x.
            m_drillship.rotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.up, m_train.TravelHeading));

            Vector2 pos = m_mapUi.WorldToMapSpace(new Vector3(m_train.TravelPosition.x, 0, m_train.TravelPosition.y));
            // Multiplying by the map's local scale keeps the train centred when the map content is
            // zoomed.
            m_mapUi.Map.anchoredPosition = -pos * m_mapUi.Map.localScale.GetXY();

            bool surface = m_train.IsVisibleOnSurface;

            if (m_train.TravelLevel != m_mapUi.IslandLevel || surface != m_mapUi.Surface)
            {
                m_mapUi.SetLevel(m_train.TravelLevel, surface);
            }
        }
        else
        {
            m_drillship.gameObject.SetActive(false);
        }
    }
}

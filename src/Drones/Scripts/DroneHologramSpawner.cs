/*
 * Shows a marker and a hologram at a helper drone's destination while a player-team drone is in a
 * transitional state. Drone state events switch this component's enabled flag. While it is
 * enabled, Update refreshes the marker and moves, shows or hides one reused hologram instance.
 * Disabling hides both.
 */
using UnityEngine;

public class DroneHologramSpawner : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private HelperDrone m_drone;
    [NotNull]
    [SerializeField]
    private Team m_team;
    [SerializeField]
    private GameObject m_hologramPrefab;
    [NotNull]
    [SerializeField]
    private DroneMarkerBehaviour m_marker;

    private GameObject m_hologramInstance;

    public HelperDrone Drone => m_drone;
    public Team Team => m_team;
    public GameObject HologramPrefab => m_hologramPrefab;
    public GameObject Hologram => m_hologramInstance;

    private void Reset()
    {
        TryGetComponent(out m_drone);
        TryGetComponent(out m_team);
    }

    private void Awake()
    {
        m_drone.StateChanged += OnDroneStateChanged;
        // Runs once at startup so that enabled matches the drone's current state before any event
        // arrives.
        OnDroneStateChanged();
    }

    private void OnDestroy()
    {
        m_drone.StateChanged -= OnDroneStateChanged;
    }

    private void OnEnable()
    {
        UpdatePreview();
    }

    private void OnDisable()
    {
        m_marker.enabled = false;

        if (m_hologramInstance != null)
        {
            m_hologramInstance.SetActive(false);
        }
    }

    private void Update()
    {
        UpdatePreview();
    }

    private void OnDroneStateChanged()
    {
        // Changing enabled makes Unity call OnEnable or OnDisable when the object is active, which
        // refreshes or hides the preview.
        enabled = m_team.IsPlayer()
            && m_drone.CurrentState.IsTransitional();

        if (enabled)
        {
            UpdatePreview();
        }
        else
        {
            m_marker.enabled = false;
        }
    }

    /// <summary>
    /// Returns null when the drone has no destination, which hides the marker and the hologram;
    /// subclasses may override it.
    /// </summary>
    protected virtual VerticalPlacement? GetDestination()
    {
        return m_drone.HasDestination ? m_drone.Destination : (VerticalPlacement?)null;
    }

    private void UpdatePreview()
    {
        VerticalPlacement? destination = GetDestination();

        if (destination.HasValue)
        {
            m_marker.enabled = true;
            m_marker.SetPosition(destination.Value.Position);
        }
        else
        {
            m_marker.enabled = false;
        }

        if (isActiveAndEnabled && m_hologramPrefab != null)
        {
            // Counts as reached only in the GoingSurface state with the drone within 0.1 units of
            // the destination; then the hologram is hidden rather than moved.
            bool reachedDestination = m_drone.CurrentState == HelperDroneState.GoingSurface
                && destination.HasValue
                && m_drone.transform.position.NearEqual(destination.Value.Position, 0.1f);

            if (destination.HasValue && !reachedDestination)
            {
                // Instantiated on first need and afterwards only repositioned, so one instance is
                // reused across trips.
                if (m_hologramInstance == null)
                {
                    m_hologramInstance = Instantiate(
                        m_hologramPrefab,
                        destination.Value.Position,
                        destination.Value.Orientation);
                }
                else
                {
                    m_hologramInstance.transform.SetPositionAndRotation(
                        destination.Value.Position,
                        destination.Value.Orientation);
                }

                m_hologramInstance.SetActive(true);
            }
            else if (m_hologramInstance != null)
            {
                m_hologramInstance.SetActive(false);
            }
        }
    }
}

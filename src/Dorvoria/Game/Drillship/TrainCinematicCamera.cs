/*
 * Switches a drillship between a cinematic camera and a periscope camera that has an iris overlay.
 * Awake finds the train through the drillship when the drillship is a TrainWagons, and subscribes
 * to its state changes; OnDestroy unsubscribes. Activate chooses a mode from a
 * PeriscopeUtils.State. The cinematic state hides the periscope. The two periscope states reveal
 * the map and place the periscope camera. Any other state shows the periscope covered by the iris,
 * with a matching notification. While the periscope is showing, each train state change recomputes
 * the state through PeriscopeUtils.GetState and updates the iris and the camera placement the same
 * way.
 */
using GameAnalyticsSDK;
using Rock;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static MathUtil;

public class TrainCinematicCamera : MonoBehaviour
{
    [NotNull, SerializeField] Drillship m_drillship;
    [NotNull, SerializeField, FormerlySerializedAs("Camera")] GameObject m_cinematicCamera;
    [NotNull, SerializeField, FormerlySerializedAs("PeriscopeCamera")] GameObject m_periscopeCamera;
    [NotNull, SerializeField] GameObject m_periscopeCameraIris;
    [NotNull, SerializeField] HudNotificationBehaviour m_periscopeIrisNotification;
    [NotNull, SerializeField] HudNotification m_wrongPlace;
    [NotNull, SerializeField] HudNotification m_wrongState;
    /// <summary>
    /// Compared as a square in ActivateCamera(CinematicCameraMode), so it must be given as a plain
    /// distance, not a squared one.
    /// </summary>
    [SerializeField, FormerlySerializedAs("m_maxDistance"), Tooltip("Max distance at which to activate the camera")]
    float m_cinematicMaxDistance = 70f;
    [NotNull, SerializeField, FormerlySerializedAs("PeriscopeLocation")] GameObject m_periscopeLocation;

    /// <summary>
    /// Stays null when the drillship is not a TrainWagons; then no state-change handler is
    /// attached.
    /// </summary>
    Train m_train;

    public Drillship Drillship => m_drillship;

    public Train Train => m_train;

    public Transform CinematicLocation => m_cinematicCamera.transform;

    public Transform PeriscopeLocation => m_periscopeLocation.transform;

    public GameObject PeriscopeCamera => m_periscopeCamera;

    public bool IsCameraActive => m_cinematicCamera.activeInHierarchy;

    public bool IsPeriscopeActive => m_periscopeCamera.activeInHierarchy;

    void Awake()
    {
        m_train = m_drillship as TrainWagons is {} wagons ? wagons.Train : null;
        if (m_train != null)
        {
            // Must be matched by the removal in OnDestroy, or the train keeps calling a destroyed
            // component.
            m_train.TrainStateChanged += OnTrainStateChanged;
        }
    }

    void OnDestroy()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged -= OnTrainStateChanged;
        }
    }

    void OnTrainStateChanged()
    {
        // State changes are ignored while the periscope is hidden; Activate sets it up the next
        // time it is opened.
        if (m_periscopeCamera.activeInHierarchy)
        {
            var state = PeriscopeUtils.GetState(this, out var transform, out var islandLevel);
            // A valid periscope position clears the iris and moves the camera there. Any other
            // state leaves the camera where it was and covers it with the iris.
            if (state is PeriscopeUtils.State.SurfacePeriscope or PeriscopeUtils.State.UndergroundPeriscope)
            {
                PeriscopeUtils.RevealMap(transform.Position, islandLevel);
                m_periscopeCameraIris.SetActive(false);
                m_periscopeCamera.transform.SetPositionAndRotation(transform.Position, transform.Orientation);
            }
            else
            {
                SetIrisNotification(state);
                m_periscopeCameraIris.SetActive(true);
            }
        }
    }

    public void ActivateCamera(CinematicCameraMode modeFlag)
    {
        // Needs the mode's bit in the options flags, a local player, and that player within range.
        // For example, with a range of 70, a player 60 away gives 3600 < 4900 and passes, while
        // one 80 away gives 6400 and fails.
        if ((Options.Instance.CinematicCamera & modeFlag) != 0 &&
            Player.Local != null &&
            Vector3.SqrMagnitude(Player.Local.transform.position - transform.position) < m_cinematicMaxDistance * m_cinematicMaxDistance)
        {
            ActivateCamera();
        }
    }

    public void ActivateCamera()
    {
        // With an inactive parent the call does nothing, so the camera is never switched on under
        // a hidden rig.
        if (m_cinematicCamera.transform.parent.gameObject.activeInHierarchy)
        {
            m_cinematicCamera.SetActive(true);
        }
    }

    public void ActivateCameraTravel() => ActivateCamera(CinematicCameraMode.Travel);
    public void ActivateCameraStateLoad() => ActivateCamera(CinematicCameraMode.StateLoad);

    public void DeactivateCamera()
    {
        m_cinematicCamera.SetActive(false);
    }

    public void Activate(PeriscopeUtils.State state, in QTransform periscopeTransform, int islandLevel)
    {
        if (state == PeriscopeUtils.State.CinematicCamera)
        {
            // The periscope is turned off first, so the two cameras are never shown together.
            m_periscopeCamera.SetActive(false);
            ActivateCamera();
        }
        else if (state is PeriscopeUtils.State.SurfacePeriscope or PeriscopeUtils.State.UndergroundPeriscope)
        {
            PeriscopeUtils.RevealMap(periscopeTransform.Position, islandLevel);

            DeactivateCamera();

            m_periscopeCameraIris.SetActive(false);
            m_periscopeCamera.transform.SetPositionAndRotation(periscopeTransform.Position, periscopeTransform.Orientation);
            m_periscopeCamera.SetActive(true);
        }
        else
        {
            // Covers states such as WrongPlace and WrongState. The periscope is shown but covered
            // by the iris, and the notification explains why.
            DeactivateCamera();

            SetIrisNotification(state);
            m_periscopeCameraIris.SetActive(true);
            m_periscopeCamera.SetActive(true);
        }
    }

    /// <summary>
    /// WrongPlace maps to m_wrongPlace, while WrongState and CinematicCamera map to m_wrongState.
    /// Any other state leaves the previous notification in place.
    /// </summary>
    void SetIrisNotification(PeriscopeUtils.State state)
    {
        if (state == PeriscopeUtils.State.WrongPlace)
        {
            m_periscopeIrisNotification.Notification = m_wrongPlace;
        }
        else if (state is PeriscopeUtils.State.WrongState or PeriscopeUtils.State.CinematicCamera)
        {
            m_periscopeIrisNotification.Notification = m_wrongState;
        }
    }
}

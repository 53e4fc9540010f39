/*
 * Orbits the chair's camera around its origin, driven by camera-movement input while this UI
 * context is enabled. OnEnable caches the Chair from Context, turns the camera's offset into
 * azimuth and elevation in the origin's local space, and remembers the camera position. Update
 * adds input to those angles, keeps them within the chair's angle limits, and places the camera
 * behind the origin. OnDisable puts the camera back at the remembered position.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// UI context for the chair prefab.
/// </summary>
public class ChairUiContext : UiContext
{
    [NotNull]
    [SerializeField] private InputActionReference m_cameraMovement;

    private Chair m_chair;
    private AzimuthElevation m_currentAzimuthElevation;
    private Vector3 m_defaultPosition;

    /// <summary>
    ///  Chair component cached on enable.
    /// </summary>
    [Display]
    public Chair Chair
    {
        get {
            return m_chair;
        }
    }

    private void OnEnable()
    {
        if (Context.TryCacheComponentSafe(ref m_chair))
        {
            // The camera-to-origin vector is the camera's viewing direction. Building the Vector4
            // from three values leaves w at 0, so the matrix only rotates it and applies no
            // translation.
            Vector3 delta = m_chair.CameraOrigin.position - m_chair.Camera.position;
            var local = m_chair.CameraOrigin.worldToLocalMatrix * new Vector4(delta.x, delta.y, delta.z);
            Vector3 d = new Vector3(local.x, local.y, local.z);
            m_currentAzimuthElevation = new AzimuthElevation(ref d);
            m_defaultPosition = m_chair.Camera.position;
        }
    }

    private void OnDisable()
    {
        // Reset camera position
        m_chair.Camera.position = m_defaultPosition;
        m_chair = null;
    }

    private void Update()
    {
        if (Context.TryCacheComponentSafe(ref m_chair))
        {
            // The limits are in degrees on the chair; x limits azimuth and y limits elevation.
            Vector2 min = m_chair.CameraMinAngle * Mathf.Deg2Rad;
            Vector2 max = m_chair.CameraMaxAngle * Mathf.Deg2Rad;

            // Update azimuth + elevation from input
            Vector2 delta = m_cameraMovement.action.ReadValue<Vector2>() * -m_chair.CameraSpeed * Mathf.Deg2Rad * Time.deltaTime;

            // A span of at least 360 degrees, for example -180 to 180, lets azimuth wrap within
            // -π..π instead of stopping at a limit.
            if ((max.x - min.x) >= 2f * Mathf.PI)
            {
                // Allow full rotation
                m_currentAzimuthElevation.Azimuth = MathUtil.Wrap(m_currentAzimuthElevation.Azimuth + delta.x, -Mathf.PI, Mathf.PI);
            }
            else
            {
                m_currentAzimuthElevation.Azimuth = Mathf.Clamp(m_currentAzimuthElevation.Azimuth + delta.x, min.x, max.x);
            }

            // Elevation is inverted (rotation around local X axis)
            m_currentAzimuthElevation.Elevation = Mathf.Clamp(m_currentAzimuthElevation.Elevation + delta.y, -max.y, -min.y);

            // Set camera position
            var cameraRotation = m_chair.CameraOrigin.rotation * m_currentAzimuthElevation.GetQuaternion();

            // Backing off CameraDistance along the view's forward keeps the origin centred in view
            // at every angle.
            m_chair.Camera.transform.position = m_chair.CameraOrigin.position - cameraRotation.GetForward() * m_chair.CameraDistance;
            m_chair.Camera.transform.rotation = cameraRotation;
        }
    }
}

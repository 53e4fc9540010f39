/*
 * Enables itself, and an optional extra behaviour, while at least one user is on the seat, by
 * listening to the ActiveUsers change event. It also exposes the camera origin, angle limits,
 * speeds and distance for other code to read.
 */
using UnityEngine;

[RequireComponent(typeof(ActiveUserGameWindow))]
public class Chair : MonoBehaviour
{
    [NotNull] [SerializeField] private ActiveUsers m_users = null!;
    [NotNull]
    [SerializeField] private Transform m_cameraOrigin = null!;
    [NotNull]
    [SerializeField] private Transform m_camera = null!;
    [SerializeField, Tooltip("X = horizontal (if min -180 and max 180 then complete rotation), Y = vertical (prefer values between (-89.99, 89.99))")] 
    private Vector2 m_cameraMinAngle = new(-180.0f, 10.0f);
    [SerializeField, Tooltip("X = horizontal (if min - 180 and max 180 then complete rotation), Y = vertical (prefer values between(-89.99, 89.99)))")]
    private Vector2 m_cameraMaxAngle = new(+180.0f, 75.0f);
    [SerializeField, Tooltip("X = horizontal, Y = vertical")]
    private Vector2 m_cameraSpeed = new(70.0f, 70.0f);
    [SerializeField, Tooltip("Camera distance from the origin")]
    private float m_cameraDistance = 1.4f;
    [SerializeField, Tooltip("Behaviour enabled when chair is being used by anyone")] 
    private Behaviour m_enableBehaviour = null!;
    
    public Transform Camera => m_camera;
    public Transform CameraOrigin => m_cameraOrigin;
    public Vector2 CameraMinAngle => m_cameraMinAngle;
    public Vector2 CameraMaxAngle => m_cameraMaxAngle;
    public Vector2 CameraSpeed => m_cameraSpeed;
    public float CameraDistance => m_cameraDistance;

    /// <summary>
    /// Editor checks: the vertical limits stay inside plus or minus 89.99 degrees, and each minimum
    /// does not exceed its maximum.
    /// </summary>
    [Validate("Vertical angle min and max must be in the range (-89.99, 89.99)")] private bool IsVerticalWithinLimit => m_cameraMinAngle.y > -89.99 && m_cameraMaxAngle.y < 89.99;
    [Validate("Minimums must be lower or equal to maximums")] private bool IsMinimumLower => m_cameraMinAngle.x <= m_cameraMaxAngle.x && m_cameraMinAngle.y <= m_cameraMaxAngle.y;

    private void Awake()
    {
        // The subscription is removed in OnDestroy. enabled is not set until the first
        // UsersChanged event.
        m_users.UsersChanged += UpdateState;
    }

    private void OnDestroy()
    {
        m_users.UsersChanged -= UpdateState;
    }

    private void UpdateState()
    {
        // Any user count above zero turns both on; zero turns both off.
        var isActive = m_users.UserCount > 0;

        if (m_enableBehaviour != null)
        {
            m_enableBehaviour.enabled = isActive;
        }
        enabled = isActive;
    }
}

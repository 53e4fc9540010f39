/*
 * While the activation action is held, this transform orbits a point m_height above m_target. Look
 * input turns azimuth and elevation, and zoom input scales the orbit distance. The listed
 * behaviours are disabled during the hold and re-enabled on frames when it is not held. Nothing
 * happens while m_gameInput has no input.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ThirdPersonCameraInput : MonoBehaviour
{
    [NotNull, SerializeField] private InputComponent m_gameInput;
    [NotNull, SerializeField] private Behaviour[] m_disableInputs = EmptyArray<Behaviour>.Value;
    
    [NotNull, SerializeField, Tooltip("Action which needs to be held to activate this component")] 
    private InputActionReference m_activation;
    [NotNull, SerializeField] private InputActionReference m_look;
    [NotNull, SerializeField] private InputActionReference m_zoom;
    [NotNull, SerializeField] private Transform m_target;

    [SerializeField] private float m_sensitivity = 2;
    [SerializeField] private float m_height = 1;
    [SerializeField] private float m_distance = 5;
    [SerializeField] private float m_minZoom = 0.2f;
    [SerializeField] private float m_maxZoom = 20f;
    [SerializeField] private float m_zoomFactor = 1.5f;

    void Update()
    {
        if (m_gameInput != null && m_gameInput.HasInput)
        {
            if (m_activation.action.IsPerformed())
            {
                foreach (var item in m_disableInputs)
                {
                    item.enabled = false;
                }
                
                // Look input is scaled by sensitivity and by π/180 before it is added to the
                // angles.
                var look = m_look.action.ReadValue<Vector2>() * m_sensitivity / 180 * Mathf.PI;
                var zoom = m_zoom.action.ReadValue<float>();

                // Positive zoom shrinks the distance: factor 1.5, zoom 1 and distance 5 give 5 /
                // 1.5 ≈ 3.33, clamped to 0.2..20.
                m_distance = MathUtil.Clamp(m_distance * (float)Mathf.Pow(m_zoomFactor, -zoom), m_minZoom, m_maxZoom);
                var qRotation = transform.rotation;
                AzimuthElevation angle = new AzimuthElevation(ref qRotation);

                // Clamped just short of ±90 so the camera never looks straight up or down, where
                // azimuth would lose meaning.
                angle.Elevation = Mathf.Clamp(angle.Elevation + look.y, -89.999f, 89.999f);
                angle.Azimuth += look.x;
                var target = m_target.position + Vector3.up * m_height;
                transform.rotation = angle.GetQuaternion();
                // Placing the camera m_distance back along its own forward keeps it facing the
                // target point.
                transform.position = target - transform.rotation.GetForward() * m_distance;
            }
            else
            {
                foreach (var item in m_disableInputs)
                {
                    // Runs on every frame the action is not held.
                    item.enabled = true;
                }
            }
        }
    }
}

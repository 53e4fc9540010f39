/*
 * Pans the helper's target from a Vector2 input action. Speed ramps up while input is held and
 * drops back to the minimum once it stops. The pan moves opposite to the input direction and is
 * scaled by speed and frame time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

using UnityEngine.Serialization;

public class UiActionPan : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private UiPanAndZoomHelper m_panHelper;
    [NotNull]
    [SerializeField]
    private InputActionReference m_pan;
    [SerializeField]
    private float    m_minSpeed              = 1f;
    [SerializeField]
    private float    m_maxSpeed              = 5f;
    [SerializeField]
    private float    m_acceleration          = 3f;
    [SerializeField]
    private float    m_deceleration          = 2000f;

    private float m_speed;

    private void OnEnable()
    {
        m_speed = m_minSpeed;
    }

    private void Update()
    {
        var pan     = m_pan.action.ReadValue<Vector2>();
        // Example: with min 1 and acceleration 3, holding for one second reaches speed 4 and the 5
        // cap after about 1.33 s. On release, 2000 times a 0.016 s frame is -32, so speed returns
        // to minimum in one frame.
        var accel   = pan.sqrMagnitude > 0 ? m_acceleration : -m_deceleration;
        m_speed     = Mathf.Clamp(m_speed + accel * Time.deltaTime, m_minSpeed, m_maxSpeed);
        m_panHelper.Pan(-pan * m_speed * Time.deltaTime);
    }
}

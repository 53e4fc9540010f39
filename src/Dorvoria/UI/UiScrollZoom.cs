/*
 * Zooms through the pan helper from two input actions and from scroll events over this object. A
 * held action zooms around the centre by m_zoomFactor raised to a power that grows with
 * m_currentSpeed. Scroll events zoom around the pointer by one factor step per unit of scroll.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

using UnityEngine.Serialization;

public class UiScrollZoom : MonoBehaviour, IScrollHandler
{
    [NotNull]
    [SerializeField]
    private UiPanAndZoomHelper  m_panHelper;
    [NotNull]
    [SerializeField]
    private InputActionReference m_zoomIn;
    [NotNull]
    [SerializeField]
    private InputActionReference m_zoomOut;
    [SerializeField, FormerlySerializedAs("m_speed")]
    private float m_zoomFactor = 1.2f;
    [SerializeField]
    private float    m_minSpeed              = 0.5f;
    [SerializeField]
    private float    m_maxSpeed              = 2.5f;
    [SerializeField]
    private float    m_acceleration          = 1.5f;
    [SerializeField]
    private float    m_deceleration          = 1000f;

    private float m_currentSpeed;

    private void OnEnable()
    {
        m_currentSpeed = m_minSpeed;
        // A multiplier of 1 keeps the scale but applies the scale limits and the position clamp
        // when the object is enabled.
        m_panHelper.ZoomAroundCenter(1);
    }

    private void Update()
    {
        float scroll = m_zoomIn.action.ReadValue<float>() - m_zoomOut.action.ReadValue<float>();
        if(scroll != 0)
        {
            var accel       = Mathf.Abs(scroll) > 0 ? m_acceleration : -m_deceleration;
            // Speed rises by m_acceleration per second and is clamped between m_minSpeed and
            // m_maxSpeed. It is reset to the minimum only in OnEnable.
            m_currentSpeed  = Mathf.Clamp(m_currentSpeed + accel * Time.deltaTime, m_minSpeed, m_maxSpeed);
            // Example: factor 1.2, zoom-in input 1 at speed 0.5 gives 1.2^0.5 ≈ 1.095 for that
            // frame. Zoom-out input makes the exponent negative, which shrinks the scale.
            m_panHelper.ZoomAroundCenter(Mathf.Pow(m_zoomFactor, scroll * m_currentSpeed));
        }
    }

    void IScrollHandler.OnScroll(PointerEventData eventData)
    {
        Vector2 localPos = m_panHelper.ScreenPointToParent(eventData.position, eventData.enterEventCamera);
        // One scroll unit up multiplies the scale by 1.2 at the default factor, and one unit down
        // divides it by 1.2. The pointer's parent-space position is the pivot.
        m_panHelper.ZoomAroundPoint(Mathf.Pow(m_zoomFactor, eventData.scrollDelta.y), localPos);
    }
}

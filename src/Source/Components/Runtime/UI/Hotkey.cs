/*
 * Raises UnityEvents from an input action. Without inspector-assigned hold listeners, a triggered
 * action raises the press event. With them, HoldState decides: releasing before the hold time
 * raises press, and holding past it raises hold.
 */
using Rock.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class Hotkey : MonoBehaviour
{
    [NotNull][SerializeField] private InputActionReference m_action = default;
    [SerializeField][Tooltip("Hold duration, zero to use default")] private float m_holdDuration = default;
    [SerializeField][FormerlySerializedAs("m_event")] private UnityEvent<BaseEventData> m_pressEvent = default;
    [SerializeField] private UnityEvent<BaseEventData> m_holdEvent = default;
    private int m_enableFrame;
    private HoldState m_holdState;

    /// <summary>
    /// Counts only listeners assigned in the inspector; listeners added at runtime do not enable
    /// hold handling.
    /// </summary>
    [Display(30)] protected bool HasHoldEvent => m_holdEvent.GetPersistentEventCount() > 0;
    /// <summary>
    /// A value of zero or less uses the Input System's default hold time.
    /// </summary>
    [Display(36)] protected float HoldDuration => m_holdDuration > 0.0f ? m_holdDuration : InputSystem.settings.defaultHoldTime;
    [DisplayPlay(42)] protected float HoldProgress => m_holdState.GetProgress(HoldDuration);

    void OnEnable()
    {
        // Clears any press in progress, so a press begun before disabling raises nothing.
        m_holdState = default;
        m_enableFrame = Time.frameCount;
    }

    void Update()
    {
        // Input is ignored for the first four frames after enabling.
        if (Time.frameCount >= m_enableFrame + 4)
        {
            if (HasHoldEvent)
            {
                switch (m_holdState.Update(m_action.action, HoldDuration))
                {
                    case HoldState.Result.Press:
                        m_pressEvent?.Invoke(new BaseEventData(EventSystem.current));
                        break;
                    case HoldState.Result.Hold:
                        m_holdEvent?.Invoke(new BaseEventData(EventSystem.current));
                        break;
                }
            }
            else if (m_action.action.triggered)
            {

                m_pressEvent?.Invoke(new BaseEventData(EventSystem.current));
            }
        }
    }
}

/*
 * Lets an input action submit the Button or Toggle on this object and then invoke an extra
 * UnityEvent. Triggers are ignored for the first four frames after each enable, so input that is
 * still counted as triggered just after the object appears is not acted on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ButtonHotkey : MonoBehaviour
{
    [SerializeField]
    [NotNull]
    private InputActionReference m_action;
    [SerializeField]
    [Tooltip("Extra event, occurs after button.OnSubmit is handled")]
    private UnityEvent m_extraEvent;

    private int m_enableFrame;

    private void OnEnable()
    {
        m_enableFrame = Time.frameCount;
    }

    private void Update()
    {
        if (Time.frameCount >= m_enableFrame + 4 &&
            m_action.action.triggered)
        {
            // A Button takes precedence over a Toggle. The extra event fires even when neither
            // exists or neither is interactable.
            if (TryGetComponent(out Button button) && button.interactable)
            {
                button.OnSubmit(new BaseEventData(EventSystem.current));
            }
            else if (TryGetComponent(out Toggle toggle) && toggle.interactable)
            {
                toggle.OnSubmit(new BaseEventData(EventSystem.current));
            }

            m_extraEvent?.Invoke();
        }
    }
}

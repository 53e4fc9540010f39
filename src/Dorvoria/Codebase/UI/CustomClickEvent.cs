/*
 * Invokes a UnityEvent when this object is clicked with the chosen mouse button, which is the
 * right button by default. Clicks with other buttons are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomClickEvent : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private PointerEventData.InputButton m_button = PointerEventData.InputButton.Right;
    [SerializeField]
    private UnityEngine.Events.UnityEvent m_event;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == m_button)
        {
            m_event?.Invoke();
        }
    }
}

/*
 * Pans a UI target by dragging with the configured pointer button. A pointer-down on this object
 * starts the drag and stores the press camera. Each Update converts the mouse position into the
 * target's parent space and pans by the movement since the last frame. Releasing the button ends
 * the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UiDragPan : MonoBehaviour, IPointerDownHandler
{
    [NotNull]
    [SerializeField]
    private UiPanAndZoomHelper  m_panHelper;
    [SerializeField]
    private PointerEventData.InputButton m_button;

    private Vector2         m_startPosition;
    private Camera          m_camera;
    private bool            m_moving;

    private void Update()
    {
        // The cast to int relies on InputButton's Left, Right and Middle values matching the
        // legacy mouse button numbers 0, 1 and 2.
        if(m_moving && Input.GetMouseButton((int)m_button))
        {
            var localPos    = m_panHelper.ScreenPointToParent(Input.mousePosition, m_camera);
            m_panHelper.Pan(localPos - m_startPosition);
            // Moving the start point forward makes each pan cover only the change since the last
            // frame, not the total since the press.
            m_startPosition = localPos;
        }
        else
            m_moving = false;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if(eventData.button == m_button)
        {
            m_startPosition = m_panHelper.ScreenPointToParent(Input.mousePosition, eventData.pressEventCamera);
            m_moving        = true;
            m_camera        = eventData.pressEventCamera;
        }
    }
}

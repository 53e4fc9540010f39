using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Handles the tooltips for a locked mouse cursor using the event system by itself.
/// </summary>
[DefaultExecutionOrder(-1)]
public class LockedCursorTooltips : MonoBehaviour
{
    // Cached list of target results
    private static List<RaycastResult> m_tmpHits = new List<RaycastResult>(32);
    // Cached reference of event data
    private static PointerEventData m_eventData;

    [NotNull, SerializeField]
    private RectTransform m_cursorPosition;


    private GameObject m_hover;


    private void Reset()
    {
        TryGetComponent(out m_cursorPosition);
    }

    private void OnDisable()
    {
        // Send exit to the current target so it isn't left hovered while disabled.
        SetHover(null);
    }

    private void Update()
    {
        // Determine position of cursor in canvas, to be converted to world then converted to eventsystem screen space
        var cursorPivotOrigin = m_cursorPosition.rect.position + m_cursorPosition.pivot * m_cursorPosition.rect.size;
        var cursorWorld = m_cursorPosition.TransformPoint(cursorPivotOrigin);
        // A null camera maps world x and y straight to screen space, which suits an overlay
        // canvas.
        var cursorScreen = RectTransformUtility.WorldToScreenPoint(null, cursorWorld);

        using (m_tmpHits.Temporary())
        {
            // Raycast to get hovering object
            var ev = GetTemporaryEventData();
            ev.position = cursorScreen;
            EventSystem.current.RaycastAll(ev, m_tmpHits);

            if (m_tmpHits.Count > 0)
            {
                // RaycastAll sorts its results, so the first hit is the topmost object.
                SetHover(m_tmpHits[0].gameObject);
            }
            else
            {
                SetHover(null);
            }
        }
    }

    private PointerEventData GetTemporaryEventData()
    {
        // Shared event data is rebuilt when the current event system's input module no longer
        // matches the one it reports.
        if (m_eventData == null ||
            m_eventData.currentInputModule != EventSystem.current.currentInputModule)
        {
            m_eventData = new PointerEventData(EventSystem.current);
        }

        return m_eventData;
    }

    private void SetHover(GameObject gameObj)
    {
        if (m_hover != gameObj)
        {
            var ev = GetTemporaryEventData();

            if (m_hover != null)
            {
                // Exit goes to the old target before enter goes to the new one.
                ExecuteEvents.Execute(m_hover, ev, ExecuteEvents.pointerExitHandler);
            }

            m_hover = gameObj;
            if (m_hover != null)
            {
                ExecuteEvents.Execute(m_hover, ev, ExecuteEvents.pointerEnterHandler);
            }
        }
    }
}

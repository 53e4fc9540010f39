using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Hover effect of a UI element: its object is shown while the pointer is over the element and the component is enabled.</summary>
public class UiHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [NotNull, SerializeField] private GameObject m_hover;

    private bool m_pointerOver;

    private void OnEnable() => Refresh();

    private void OnDisable() => Refresh();

    private void Refresh()
    {
        if (m_hover != null)
            m_hover.SetActive(m_pointerOver && isActiveAndEnabled);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        m_pointerOver = true;
        Refresh();
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        m_pointerOver = false;
        Refresh();
    }
}

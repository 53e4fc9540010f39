using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Context menu: shown on demand, hidden again as soon as the UI selection leaves it.</summary>
public class ContextMenuUi : MonoBehaviour
{
    private bool m_hadSelection;

    public void Show()
    {
        m_hadSelection = false;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        bool inside = selected != null && selected.transform.IsChildOf(transform);
        if (m_hadSelection && !inside)
            gameObject.SetActive(false);
        m_hadSelection |= inside;
    }
}

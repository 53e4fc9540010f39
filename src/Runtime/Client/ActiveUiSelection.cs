using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Keeps the UI selection on the active element while enabled: selects it again when the selection is lost.</summary>
public class ActiveUiSelection : MonoBehaviour
{
    private GameObject m_activeElement;

    public GameObject ActiveElement
    {
        get => m_activeElement;
        set
        {
            m_activeElement = value;
            Select();
        }
    }

    private void OnEnable() => Select();

    private void Update()
    {
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null)
            Select();
    }

    private void Select()
    {
        if (isActiveAndEnabled && m_activeElement != null && m_activeElement.activeInHierarchy && EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(m_activeElement);
    }
}

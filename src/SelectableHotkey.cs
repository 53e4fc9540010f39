/*
 * Raises a UnityEvent when an input action triggers while the referenced selectable is
 * interactable and is the EventSystem's current selection, so the hotkey only acts on the focused
 * control.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class SelectableHotkey : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Selectable m_selectable;
    [NotNull]
    [SerializeField]
    private InputActionReference m_action;

    [SerializeField]
    [Tooltip("Event triggered when hotkey is pressed on active and interactable selectable")]
    private UnityEngine.Events.UnityEvent m_event;

    void Reset()
    {
        // Reset runs when the component is added or reset in the editor, and fills in the
        // selectable from the same GameObject.
        TryGetComponent(out m_selectable);
    }

    void Update()
    {
        if (
            m_action.action.triggered &&
            m_selectable.IsInteractable() &&
            UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == m_selectable.gameObject)
        {
            m_event?.Invoke();
        }
    }
}

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Toggles target toggle when it is selected by mouse/keyboard/gamepad.
/// </summary>
public class ToggleByNavigation : MonoBehaviour, ISelectHandler
{
    [NotNull]
    [SerializeField]
    private Toggle m_target;

    private void Reset()
    {
        TryGetComponent(out m_target);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (eventData is AxisEventData e)
        {
            m_target.isOn = true;
        }
    }
}

using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Extension component for helper drone UI providing hotkeys.
/// </summary>
public class HelperDroneUiHotkeys : MonoBehaviour
{
    /// <summary>
    /// Owner of drone UIs.
    /// </summary>
    [SerializeField, NotNull] private HelperDroneBaseUi m_droneUi;

    /// <summary>
    /// Hotkey for selecting previous item.
    /// </summary>
    [SerializeField, NotNull] private InputActionReference m_prevSlot;

    /// <summary>
    /// Hotkey for selecting next item.
    /// </summary>
    [SerializeField, NotNull] private InputActionReference m_nextSlot;

    private void Update()
    {
        if (m_nextSlot.action.triggered && m_nextSlot.action.IsPressed())
        {
            m_droneUi.SelectNextItem(true, m_nextSlot.action.WasPressedThisFrame());
        }

        if (m_prevSlot.action.triggered && m_prevSlot.action.IsPressed())
        {
            m_droneUi.SelectNextItem(false, m_prevSlot.action.WasPressedThisFrame());
        }
    }
}

/*
 * Whenever the user's used object changes, resets the ToolInput of the tools if there is one,
 * which clears a toggled alt-fire and sends empty tool input.
 */
using UnityEngine;

/// <summary>
/// Cancels zoom when user state is changed.
/// </summary>
public class ToolZoomOut : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Tools m_tools;

    [NotNull]
    [SerializeField]
    private User m_user;

    private void OnEnable()
    {
        m_user.UseObjectChanged += OnUseObjectChanged;
    }

    private void OnDisable()
    {
        m_user.UseObjectChanged -= OnUseObjectChanged;
    }

    private void OnUseObjectChanged(ActiveUsers previous, ActiveUsers current)
    {
        if (m_tools.ToolInput != null)
            m_tools.ToolInput.ResetInput();
    }
}

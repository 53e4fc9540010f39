/*
 * Lets UI move navigation leave a selected, interactable TMP input field by deactivating it when a
 * move fits the field's orientation. For horizontal fields the caret must already sit at the edge
 * being moved toward. For multi-line fields the move must not come from a keyboard key.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using Rock.Unity;
using TMPro;

public class InputFieldUiNavigation : MonoBehaviour
{
    [NotNull][SerializeField] private TMP_InputField m_inputField = default;
    [SerializeField] private bool m_horizontal = default;

    private void Reset()
    {
        // Editor Reset fills the field from the same GameObject.
        TryGetComponent(out m_inputField);
    }

    void Update()
    {
        if (m_inputField.IsInteractable() && EventSystem.current.currentSelectedGameObject == m_inputField.gameObject)
        {
            if (EventSystem.current.currentInputModule is InputSystemUIInputModule module && module.move != null && module.move.action.triggered)
            {
                var dir = module.move.action.ReadValue<Vector2>();
                if (m_horizontal ? ApplyHorizontalNavigation(module, dir) : ApplyVerticalNagivation(module, dir))
                {
                    m_inputField.DeactivateInputField();
                }
            }
        }
    }

    private bool ApplyHorizontalNavigation(InputSystemUIInputModule module, Vector2 dir)
    {
        // Moving right needs the caret after the last character; moving left needs it at 0. For
        // "abc", a right move leaves only with the caret at 3.
        var length = dir.x > 0.0f ? m_inputField.textComponent.textInfo.characterCount : 0;
        return Mathf.Abs(dir.x) > InputSystem.settings.defaultButtonPressPoint &&
               CanApplyNavigationEvents(dir.x > 0.0f, module.move.action) &&
               m_inputField.caretPosition == length;
    }

    private bool ApplyVerticalNagivation(InputSystemUIInputModule module, Vector2 dir)
    {
        return Mathf.Abs(dir.y) > InputSystem.settings.defaultButtonPressPoint &&
               CanApplyNavigationEvents(dir.y > 0.0f, module.move.action);
    }

    private bool CanApplyNavigationEvents(bool up, InputAction action)
    {
        // Multi-line fields use keys such as arrows to move the caret, so only non-key controls
        // like a stick may navigate out.
        if (m_inputField.lineType == TMP_InputField.LineType.SingleLine)
        {
            return true;
        }

        return !(action.activeControl is KeyControl);
    }
}

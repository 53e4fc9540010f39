/*
 * Shows a configured binding path as formatted text, next to the name of the action it belongs to.
 * The action is either the fixed action, if one is set, or the first action in the binding UI's
 * groups that has a binding whose effective path matches the path, ignoring case. When nothing
 * matches, the action label is cleared. Both labels are refreshed only in OnEnable.
 */
using System;

using UnityEngine;
using UnityEngine.InputSystem;

using TMPro;

public class OptionsBindingDescriptionUi : MonoBehaviour
{
    [InputControl]
    [SerializeField]
    private string          m_bindingPath           = string.Empty;
    [NotNull]
    [SerializeField]
    private OptionsBindingUi m_bindingUi;
    [NotNull]
    [SerializeField]
    private TMP_Text        m_bindingText;
    [NotNull]
    [SerializeField]
    private TMP_Text        m_actionText;
    [SerializeField]
    private InputActionDefinition m_fixedAction;

    private void OnEnable()
    {
        Refresh();
    }

    private void Refresh()
    {
        // The binding is built from the path only so it can be formatted. Its text doesn't depend
        // on any action.
        m_bindingText.SetTextValue(new InputBindingSubformat(new InputBinding(m_bindingPath)));
        if(m_fixedAction != null)
        {
            m_actionText.SetTextValue(m_fixedAction.Name);
        }
        else
        {
            if(TryGetAction(m_bindingPath, out var action))
                m_actionText.SetTextValue(action.Name);
            else
                m_actionText.SetTextValue(string.Empty);
        }
    }

    /// <summary>
    /// Scans groups, then actions, then bindings in order and returns the first match. If several
    /// actions share the path, the order of Groups decides which name is shown.
    /// </summary>
    private bool TryGetAction(string bindingPath, out InputActionDefinition action)
    {
        foreach(var group in m_bindingUi.Groups)
        {
            foreach(var act in group.Actions)
            {
                foreach(var binding in act.Action.bindings)
                {
                    if(binding.effectivePath.Equals(bindingPath, StringComparison.OrdinalIgnoreCase))
                    {
                        action = act;
                        return true;
                    }
                }
            }
        }

        action = null;
        return false;
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Contains hotkeys for switching between enabled tabs.
/// </summary>
public class TabContainerHotkeys : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private InputActionReference m_next;
    
    [NotNull]
    [SerializeField]
    private InputActionReference m_previous;

    [Tooltip("When not null, tabs are dynamically loaded from children of this object")]
    [SerializeField]
    private Transform m_dynamicTabRoot;

    [NotNull]
    [SerializeField]
    private List<Toggle> m_tabs;

    private void Update()
    {
        if (m_next.action.triggered)
        {
            ActivateTab(true, m_next.action.WasPressedThisFrame());
        }

        if (m_previous.action.triggered)
        {
            ActivateTab(false, m_previous.action.WasPressedThisFrame());
        }
    }

    private void ActivateTab(bool forward, bool wrap)
    {
        if (m_dynamicTabRoot != null)
        {
            m_dynamicTabRoot.GetComponentsInChildren(false, m_tabs);
        }
        
        int count = m_tabs.Count;
        int increment = forward ? 1 : -1;
        int start = forward ? 0 : count - 1;
        for (int i = 0; i < m_tabs.Count; i++)
        {
            if (m_tabs[i].isOn)
            {
                start = i + increment;
                break;
            }
        }

        if (wrap)
        {
            for (int i = 0; i < count; i++)
            {
                int index = MathUtil.Mod(start + i * increment, count);
                if (TryActivateTab(m_tabs, index))
                {
                    break;
                }
            }
        }
        else
        {
            for (int i = start; i >= 0 && i < count; i += increment)
            {
                if (TryActivateTab(m_tabs, i))
                {
                    break;
                }
            }
        }
    }

    private bool TryActivateTab(List<Toggle> tabs, int index)
    {
        Toggle tab = tabs[index];
        if (tab.isActiveAndEnabled && tab.IsInteractable())
        {
            tab.isOn = true;
            return true;
        }

        return false;
    }
}

using System;
using UnityEngine;

// The game's developer mode: off until switched on (DevModeInput's key combination); debug tools and texts read it.
public static class DevMode
{
    private static bool m_enabled;

    public static event Action Changed;

    public static bool Enabled
    {
        get => m_enabled;
        set
        {
            if (m_enabled == value)
                return;
            m_enabled = value;
            Changed?.Invoke();
        }
    }

    // Developer mode, or always in the editor.
    public static bool EnabledOrEditor => m_enabled || Application.isEditor;
}

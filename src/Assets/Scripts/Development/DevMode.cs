using System;
using UnityEngine;

/// <summary>Developer mode of a running game (switched by DevModeInput's key combination): shows debug tools and lifts limits.</summary>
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

    /// <summary>Developer mode, or running in the editor.</summary>
    public static bool EnabledOrEditor => Enabled || Application.isEditor;
}

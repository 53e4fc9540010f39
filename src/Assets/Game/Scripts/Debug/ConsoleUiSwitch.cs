/*
 * On the first enable, creates a hidden GameObject that survives scene loads and carries one T.
 * After that it only flips the component's enabled flag, so state kept on the component persists
 * between showing and hiding.
 */
using UnityEngine;

/// <summary> 
/// Wraps creating/destroying UI script in a console singleton-like buttons
/// </summary>
public static class ConsoleUiSwitch<T> where T : Behaviour
{
    /// <summary>
    /// Static fields are separate for each closed generic type, so there is one instance per T.
    /// Unity's null check also treats a destroyed instance as missing, so the next enable builds a
    /// new object.
    /// </summary>
    static T m_instance;

    public static T Instance => m_instance;

    public static bool Enabled
    {
        get => m_instance != null && m_instance.enabled;
        set => SetEnabled(value);
    }

    public static void Toggle()
    {
        Enabled = !Enabled;
    }

    static void SetEnabled(bool enable)
    {
        if (enable)
        {
            if (m_instance == null)
            {
                var go = new GameObject("Console");
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);

                m_instance = go.AddComponent<T>();
            }

            m_instance.enabled = true;
        }
        else
        {
            if (m_instance != null)
                m_instance.enabled = false;
        }
    }
}

/*
 * Immediate-mode developer overlay that draws one tab per registered page and calls the active
 * page's GUI callback with whether screen input is enabled. Pages are added globally through
 * Register as a name, a GUI callback and optional load and unload callbacks. The page list and
 * active index are static, so all instances share them. Choosing another page, through a tab or
 * NextPage, runs the old page's unload and then the new page's load. Enabling or disabling the
 * component runs the active page's load or unload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class DevOutput : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private InputComponent m_screenInput;

    /// <summary>
    /// Tuple items are the tab name, the GUI callback taking the input-enabled flag, the load
    /// callback and the unload callback.
    /// </summary>
    private static List<(string, Action<bool>, Action, Action)> m_handlers = new List<(string, Action<bool>, Action, Action)>();
    /// <summary>
    /// OnEnable, OnDisable and OnGUI check this index against the count first, so they do nothing
    /// while no page is registered.
    /// </summary>
    private static int m_activeHandler;

    private void OnEnable()
    {
        if (m_activeHandler < m_handlers.Count)
        {
            m_handlers[m_activeHandler].Item3?.Invoke();
        }
    }

    private void OnDisable()
    {
        if (m_activeHandler < m_handlers.Count)
        {
            m_handlers[m_activeHandler].Item4?.Invoke();
        }
    }

    private void OnGUI()
    {
        // The area covers the whole screen: the tab bar and key hint go at the top, and the active
        // page lays out its own GUI below them.
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.BeginHorizontal();
        for (int i = 0; i < m_handlers.Count; i++)
        {
            if (ToggleButton(m_activeHandler == i, m_handlers[i].Item1, DevOutput.Styles.TabButton, DevOutput.Styles.TabButtonPressed))
            {
                // ToggleButton returns true for the active tab on every frame it is not clicked,
                // so this check limits SetPage to clicks on other tabs.
                if (m_activeHandler != i)
                {
                    SetPage(i);
                }
            }
        }

        GUILayout.Space(10);
        GUILayout.BeginVertical();
        GUILayout.Label("Next page - F10\r\nEnable input - SHIFT + F10" + (m_screenInput.enabled ? " (enabled)" : null));
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
        GUILayout.Space(5);
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        if (m_activeHandler < m_handlers.Count)
        {
            // Called on each OnGUI event, which can happen several times per frame.
            m_handlers[m_activeHandler].Item2(m_screenInput.enabled);
        }

        GUILayout.EndArea();
    }

    /// <summary>
    /// Draws the button with a red tint while value is true and restores the previous GUI colors
    /// afterward. Null styles fall back to the IconButton styles. It returns value flipped when
    /// clicked, so true and a click give false.
    /// </summary>
    private bool ToggleButton(bool value, string text, GUIStyle on = null, GUIStyle off = null)
    {
        Color backgroundColor = GUI.backgroundColor;
        Color contentColor = GUI.contentColor;
        if (value)
        {
            GUI.backgroundColor = Color.red;
            GUI.contentColor = new Color(1, 0.75f, 0.5f);
        }

        bool pressed = GUILayout.Button(text, value ? on ?? DevOutput.Styles.IconButtonPressed : off ?? DevOutput.Styles.IconButton);

        GUI.backgroundColor = backgroundColor;
        GUI.contentColor = contentColor;

        return pressed ? !value : value;
    }

    /// <summary>
    /// Requires at least one registered page and a valid current index, because it indexes the list
    /// before and after the change.
    /// </summary>
    private static void SetPage(int value)
    {
        m_handlers[m_activeHandler].Item4?.Invoke();
        // The modulo wraps past the last page; for example, 3 pages and a value of 3 give page 0.
        m_activeHandler = value % m_handlers.Count;
        m_handlers[m_activeHandler].Item3?.Invoke();
    }

    public bool NextPage()
    {
        if (m_handlers.Count > 0)
        {
            SetPage(m_activeHandler + 1);
            // False when the step wrapped back to page 0, such as moving on from the last of 3
            // pages.
            return m_activeHandler != 0;
        }

        return false;
    }

    /// <summary>
    /// Pages are appended in registration order and nothing here removes them; a duplicate name
    /// gives a separate tab.
    /// </summary>
    public static void Register(string name, Action<bool> onGui, Action onLoad = null, Action onUnload = null)
    {
        m_handlers.Add((name, onGui, onLoad, onUnload));
    }

    /// <summary>
    /// Styles are built from GUI.skin when the class is first used, and Unity allows GUI.skin to be
    /// accessed only from GUI code such as OnGUI.
    /// </summary>
    public static class Styles
    {
        public static GUIStyle Title = new GUIStyle(GUI.skin.label)
        {
            fontSize = 18,
            alignment = TextAnchor.MiddleCenter
        };

        /// <summary>
        /// The font names are OS fonts listed as fallbacks, at size 13 here and size 15 for
        /// MonospaceBig.
        /// </summary>
        public static readonly GUIStyle Monospace = new GUIStyle(GUI.skin.label)
        {
            font = Font.CreateDynamicFontFromOSFont(new[] { "Consolas Bold", "Lucida Console", "Courier New" }, 13)
        };

        public static readonly GUIStyle MonospaceBig = new GUIStyle(GUI.skin.label)
        {
            font = Font.CreateDynamicFontFromOSFont(new[] { "Consolas Bold", "Lucida Console", "Courier New" }, 15)
        };

        public static readonly GUIStyle IconButton = new GUIStyle(GUI.skin.button)
        {
            imagePosition = ImagePosition.ImageAbove
        };

        /// <summary>
        /// The pressed variants use the button's active look as their normal look, so a selected
        /// button is drawn as held down.
        /// </summary>
        public static readonly GUIStyle IconButtonPressed = new GUIStyle(IconButton)
        {
            normal = GUI.skin.button.active,
            onNormal = GUI.skin.button.onActive
        };

        public static readonly GUIStyle TabButton = new GUIStyle(GUI.skin.button)
        {
            padding = new RectOffset(20, 20, 8, 8)
        };

        public static readonly GUIStyle TabButtonPressed = new GUIStyle(TabButton)
        {
            normal = GUI.skin.button.active,
            onNormal = GUI.skin.button.onActive
        };

        public static readonly GUIStyle LabelClip = new GUIStyle(GUI.skin.label)
        {
            clipping = TextClipping.Clip,
            wordWrap = false
        };
    }
}

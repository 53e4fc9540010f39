/*
 * Draws the console as an immediate-mode GUI over the top half of the screen: a scrolling output
 * label above an input field that keeps keyboard focus. While enabled it listens to
 * Console.Output, appending text and scrolling to the bottom. Keys are handled before drawing:
 * Escape clears the input or closes an empty console, Enter runs a non-blank line, and Ctrl plus
 * backquote disables the component.
 */
using System;
using System.Text;
using UnityEngine;

public class ConsoleUi : MonoBehaviour
{
    static class Styles
    {
        /// <summary>
        /// The styles are built on first use inside OnGUI, since GUI.skin may only be read during
        /// GUI calls.
        /// </summary>
        public static readonly GUIStyle Background = new GUIStyle(GUI.skin.box) { normal = GUI.skin.verticalScrollbarThumb.normal };
        public static readonly GUIStyle Monospace = new GUIStyle(GUI.skin.label) { font = DevOutput.Styles.Monospace.font, };
        public static readonly GUIStyle MonospaceTextBox = new GUIStyle(GUI.skin.textField) { font = DevOutput.Styles.Monospace.font };
    }

    const string m_editName = "ConsoleInputBox";

    string m_inputText = string.Empty;
    string m_output = string.Empty;
    Vector2 m_scroll;

    void OnEnable()
    {
        Console.Output += OnOutput;
    }

    void OnDisable()
    {
        Console.Output -= OnOutput;
    }

    void OnGUI()
    {
        // Blankness is judged before this event's keys act, so Escape with text present first
        // clears it and only a second press closes.
        bool isInputEmpty = string.IsNullOrWhiteSpace(m_inputText);
        Event currentEvt = Event.current;
        
        if (currentEvt.type == EventType.KeyDown)
        {
            if (currentEvt.keyCode == KeyCode.Escape)
            {
                if (isInputEmpty)
                {
                    ConsoleUiSwitch<ConsoleUi>.Enabled = false;
                }
                else
                {
                    m_inputText = string.Empty;
                }
            }

            // Turning off the component itself makes ConsoleUiSwitch.Enabled read false, because
            // that property checks the instance's enabled flag.
            if (currentEvt.keyCode == KeyCode.BackQuote && currentEvt.control)
            {
                enabled = false;
            }

            if (!isInputEmpty)
            {
                if (currentEvt.keyCode == KeyCode.Return || currentEvt.keyCode == KeyCode.KeypadEnter)
                {
                    // Use marks the key event as consumed, so the text field drawn below does not
                    // receive the same Enter.
                    currentEvt.Use();
                    Console.Execute(m_inputText);
                    m_inputText = string.Empty;
                }
            }
        }

        GUI.backgroundColor = new Color(1, 1, 1, 0.87F);
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height / 2), Styles.Background);
        // Only the area background is drawn translucent; the colour is reset before the inner
        // controls.
        GUI.backgroundColor = Color.white;

        GUILayout.BeginVertical();
        m_scroll = GUILayout.BeginScrollView(m_scroll, false, true, GUILayout.ExpandHeight(true));
        GUILayout.Label(m_output, Styles.Monospace);
        GUILayout.EndScrollView();

        // Naming the field lets the check at the end find it and take focus back whenever another
        // control holds it.
        GUI.SetNextControlName(m_editName);
        m_inputText = GUILayout.TextField(m_inputText, Styles.MonospaceTextBox);
        GUILayout.EndVertical();

        GUILayout.EndArea();

        if(GUI.GetNameOfFocusedControl() != m_editName)
        {
            GUI.FocusControl(m_editName);
        }
    }

    void OnOutput(StringBuilder obj)
    {
        // Each message is appended; a null builder, sent by Console.Clear, empties the history.
        if (obj != null)
            m_output += obj.ToString();
        else
            m_output = string.Empty;

        // The scroll view clamps this huge offset to the bottom, so the newest output stays in
        // view.
        m_scroll = new Vector2(0, float.MaxValue);
    }
}

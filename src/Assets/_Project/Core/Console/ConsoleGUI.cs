/*
 * Draws a text input console across the top half of the screen with Unity's immediate-mode GUI. It
 * runs the typed line through Console_old.Execute on Enter and disables itself on backquote.
 */
using UnityEngine;

public class ConsoleGui : MonoBehaviour
{
    private static class Styles
    {
        /// <summary>
        /// Built from GUI.skin, which Unity only allows inside OnGUI. Styles is first touched
        /// there.
        /// </summary>
        public static GUIStyle Background = new GUIStyle(GUI.skin.box)
        {
            normal = GUI.skin.verticalScrollbarThumb.normal,
        };
    }

    private const string m_editName = "ConsoleEdit";

    private Vector2 m_scroll;
    private string m_text;

    private void OnGUI()
    {
        Event evt = Event.current;

        if (evt.type == EventType.KeyDown)
        {
            if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
            {
                // Consuming the key stops the text field from also handling it. The field is
                // cleared after the line has run.
                evt.Use();
                Console_old.Execute(m_text);
                m_text = string.Empty;
            }
            else if (evt.keyCode == KeyCode.BackQuote)
            {
                evt.Use();
                // Disabling the component stops further OnGUI calls. ConsoleGuiInput turns it back
                // on.
                enabled = false;
                return;
            }
        }

        // The translucent tint applies only to the area background. It is reset to white before
        // the inner controls are drawn.
        GUI.backgroundColor = new Color(1f, 1f, 1f, 0.87f);
        GUILayout.BeginArea(new Rect(0f, 0f, Screen.width, Screen.height / 2), Styles.Background);

        GUI.backgroundColor = Color.white;
        GUILayout.BeginVertical();
        {
            m_scroll = GUILayout.BeginScrollView(m_scroll, false, true, GUILayout.ExpandHeight(true));
            {

            }
            GUILayout.EndScrollView();

            GUI.SetNextControlName(m_editName);
            m_text = GUILayout.TextField(m_text);
        }
        GUILayout.EndVertical();

        GUILayout.EndArea();

        // Keep the focus on the edit field
        if (GUI.GetNameOfFocusedControl() != m_editName)
            GUI.FocusControl(m_editName);
    }
}

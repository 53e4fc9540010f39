/*
 * Draws a centred developer settings panel with immediate-mode GUI while the component is enabled,
 * in edit mode as well as play mode. A DevScreenGui is created and refreshed on enable, draws its
 * controls inside the panel every GUI pass, and is disposed on destroy. When it reports a change,
 * DevSettings.RaiseChanged is called.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DevScreen : MonoBehaviour
{
    public bool DrawGUI = true;

    private DevScreenGui m_gui;

    private static class Styles
    {
        /// <summary>
        /// Keeping this initializer in a nested static class delays it until Styles is first
        /// touched, which happens inside OnGUI, where GUI.skin can be read.
        /// </summary>
        public static GUIStyle Title = new GUIStyle(GUI.skin.label)
        {
            fontSize = 18,
            alignment = TextAnchor.MiddleCenter,
        };
    }

    private void OnEnable()
    {
        if (m_gui == null)
            m_gui = new DevScreenGui();
        m_gui.Refresh();
        // Re-enabling always shows the panel again, even if DrawGUI was turned off before.
        DrawGUI = true;
    }

    private void OnDestroy()
    {
        if (m_gui != null)
        {
            m_gui.Dispose();
            m_gui = null;
        }
    }

    private void OnGUI()
    {
        if (!DrawGUI)
            return;

        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.Space(20f);
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("Dev screen", Styles.Title);

        // A true result from the panel's drawing is treated as a settings change and broadcast to
        // listeners.
        if (m_gui.OnGUI())
        {
            DevSettings.RaiseChanged();
        }

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Reset"))
        {
            DevSettings.Reset();
        }

        if (GUILayout.Button("Close"))
        {
            // Disabling the component stops Unity calling OnGUI, so the panel disappears until the
            // component is enabled again.
            enabled = false;
        }

        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }
}

/*
 * Owns the toggle for ConsoleGui. A hidden GameObject that survives scene loads carries this
 * component, which flips the console on backquote while DevMode is enabled.
 */
using UnityEngine;

// Input component that displays the GUI console
public class ConsoleGuiInput : MonoBehaviour
{
    private ConsoleGui m_gui;

    private static void Init()
    {
        var go = new GameObject("Console", typeof(ConsoleGuiInput)) { hideFlags = HideFlags.HideAndDontSave };

        DontDestroyOnLoad(go);
    }

    private void Update()
    {
        if (DevMode.Enabled && Input.GetKeyDown(KeyCode.BackQuote))
        {
            if (m_gui == null)
            {
                // The console component is added on first use and reused after that.
                m_gui = gameObject.GetOrAddComponent<ConsoleGui>();
                m_gui.enabled = true;
            }
            else
            {
                m_gui.enabled = !m_gui.enabled;
            }
        }
    }
}

/*
 * Draws, through OnGUI, a text box beside the drillship with the brain's target state and its
 * three countdowns in whole seconds, only while the brain is active and the main camera can place
 * the label. The text is rebuilt each frame in a reused StringBuilder and turned into a string
 * only when it changes.
 */
using System.Text;
using UnityEngine;

public class CogDrillshipBrainDebug : MonoBehaviour
{
    [SerializeField, NotNull] private CogDrillshipBrain m_brain;
    [NotNull, SerializeField] private DrillshipLogo m_logo;

    [SerializeField] private Vector3 m_drawOffset = Vector3.zero;
    [SerializeField] private float m_textDist = 500f;

    private StringBuilder m_debugText = new StringBuilder(128);
    private string m_tmpString;
    
    private void Reset()
    {
        // Fills the brain reference from the same object when the component is reset in the
        // editor.
        TryGetComponent(out m_brain);
    }

    private void OnGUI()
    {
        if (m_brain.isActiveAndEnabled && Camera.main.CanDrawGui(transform, m_drawOffset, m_textDist, out Vector3 pos))
        {
            // Prefers the logo resource name and falls back to the object name.
            string brainName = m_logo.LogoResource != null ? m_logo.LogoResource.name : m_brain.gameObject.name;
            m_debugText.Clear();
            m_debugText.AppendLine(brainName);
            m_debugText.Append("State: ")
                .AppendLine(m_brain.TargetState.ToString());
            // ExitTime minus the crew-return duration, which is the point at which Tick stops
            // spawning reinforcements and starts loading crews.
            m_debugText.Append("Call crew in: ")
                .Concat((int)(m_brain.ExitTime - m_brain.CallCrewDuration))
                .AppendLine("s");
            m_debugText.Append("Latest departure in: ")
                .Concat((int)m_brain.TimeUntilDeparture)
                .AppendLine("s");
            m_debugText.Append("Forced exit in: ")
                .Concat((int)m_brain.ExitTime)
                .AppendLine("s");

            // Trims the trailing line break so the label ends on its last line of text.
            m_debugText.TrimEnd("\r\n");

            // Allocates a new string only when the text has changed.
            if (m_debugText.EqualsString(m_tmpString) == false)
            {
                m_tmpString = m_debugText.ToString();
            }

            // GUI y runs downward, so pos.y is flipped. The area starts 10 px right of the point,
            // and the half-screen offset with flexible space above and below centres the box
            // vertically on it.
            var texturePos = new Vector2(pos.x + 10, Screen.height - pos.y - Screen.height * 0.5f);
            var textureSize = new Vector2(Screen.width, Screen.height);
            
            GUILayout.BeginArea(new Rect(texturePos, textureSize));
            {
                GUILayout.FlexibleSpace();

                GUILayout.BeginHorizontal();
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    {
                        GUILayout.Label(m_tmpString);
                    }
                    GUILayout.EndVertical();
                    GUILayout.FlexibleSpace();
                }

                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndArea();

        }
    }
}

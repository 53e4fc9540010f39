/*
 * Each frame rebuilds the text of the Text component on the same GameObject, showing the island
 * state and the field of view, aspect and lossy scale of the camera returned by
 * CameraPriority.GetActiveCamera(0), and reuses one StringBuilder to limit per-frame allocation.
 */
using System.Text;
using UnityEngine.UI;
using UnityEngine;

public class HudDebugText : MonoBehaviour
{
  Text m_text;

  private void Awake()
  {
    m_text = GetComponent<Text>();
  }

  private void Update()
  {
    m_builder.Clear();

    Camera maincam = CameraPriority.GetActiveCamera(0);

    m_builder.AppendFormat("Island state: {0}", Island.Current.State).AppendLine();
    m_builder.AppendFormat("Fov: {0}", maincam.fieldOfView).AppendLine();
    m_builder.AppendFormat("Aspect: {0}", maincam.aspect).AppendLine();
    m_builder.AppendFormat("Scale: {0}", maincam.transform.lossyScale).AppendLine();

    m_text.text = m_builder.ToString();
  }

  private StringBuilder m_builder = new StringBuilder(64);
}

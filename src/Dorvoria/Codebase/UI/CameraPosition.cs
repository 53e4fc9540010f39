/*
 * Each frame, writes the active camera's world position into the text using m_format (x, y, z with
 * one decimal by default). When no camera is active, the text keeps its last value.
 */
using TMPro;
using UnityEngine;

public class CameraPosition : MonoBehaviour
{
    [SerializeField]
    private string m_format = "{0:0.0} {1:0.0} {2:0.0}";
    [SerializeField]
    private TextMeshProUGUI m_text;

    private void Update()
    {
        var camera = CameraPriority.GetActiveCamera();
        if (camera != null)
        {
            var position = camera.transform.position;
            m_text.SetTextFormat(m_format, position.x, position.y, position.z);
        }
    }
}

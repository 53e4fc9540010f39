using UnityEngine;

/// <summary>
/// Toggles an <see cref="Object"/> based on whether the local player can use the tool.
/// </summary>
public class ToolUiSwitch : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private ToolItemDefinition m_tool;
    
    [NotNull]
    [SerializeField]
    private Object m_target;

    private Tools m_tools;
    
    private void Update()
    {
        m_target.SetActive(
            Player.Local.TryCacheComponentSafe(ref m_tools) 
            && m_tools.CanUseTool(m_tool));
    }
}

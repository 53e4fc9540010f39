/*
 * Each frame, shows a progress window for the building tool's removal progress while the tool is
 * locally active and has a progress value, and hides it otherwise. The window is destroyed
 * together with this component.
 */
using Rock.Unity;
using UnityEngine;

/// <summary>
/// Shows the removal progress of the given <see cref="BuildingTool"/>.
/// </summary>
public class BuildingToolRemovalProgress : MonoBehaviour
{
    [SerializeField]
    private BuildingTool m_buildingTool = null;

    [NotNull]
    [SerializeField]
    private ProgressWindowUi m_progressTemplate = null;

    private ProgressWindowHelper m_progressUi;

    private void OnDestroy()
    {
        m_progressUi.Destroy();
    }

    private void Update()
    {
        if (m_buildingTool.RemovalProgress.HasValue && m_buildingTool.IsLocallyActive)
        {
            m_progressUi.Show(m_progressTemplate, m_buildingTool.RemovalProgress.Value);
        }
        else
        {
            m_progressUi.Hide();
        }
    }
}

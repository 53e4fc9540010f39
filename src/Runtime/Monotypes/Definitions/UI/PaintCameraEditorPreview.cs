/*
 * Runs in edit mode and play mode, storing a preset GUID and a camera controller that only
 * subclasses can read.
 */
using UnityEngine;

[ExecuteAlways]
public class PaintCameraEditorPreview : MonoBehaviour
{
    /// <summary>
    /// Starts as GUID.Empty until a value is serialized into it.
    /// </summary>
    [SerializeField]
    [ReadOnlyField]
    private GUID m_previewPreset = GUID.Empty;

    [NotNull]
    [SerializeField]
    private PaintCameraController m_controller;
    protected PaintCameraController Controller => m_controller;

    protected GUID PreviewPresetGuid => m_previewPreset;
}

/*
 * Holds first-person rendering settings for a tool: the vertical FOV and depth compression used to
 * draw it, the animator controller for the user's first-person hands, how much camera FOV change
 * carries over to the tool, and the tool's renderers. Reset fills the renderer list from this
 * transform through FirstPersonUtils, and ValidateRenderers checks the stored list against the
 * hierarchy with the same helper.
 */
using UnityEngine;

/// <summary>
/// First person rendering settings for tools
/// </summary>
[ExecuteAlways]
public class ToolFirstPersonData : MonoBehaviour
{
    [SerializeField] 
    [Tooltip("Vertical field-of-view when rendering tool in first person")] 
    private float m_verticalFov = 77f;
    
    [SerializeField] 
    [Tooltip("How much to compress depth when rendering tool in first person")] 
    private float m_depthScale = 0.1f;
    
    [NotNull]
    [SerializeField] 
    [Tooltip("Animator controller for agent first person hands when using this tool.")] 
    private RuntimeAnimatorController m_handsAnimatorController;
    
    [SerializeField] 
    [Tooltip("How much FOV scaling to apply to the first person tool (for effects changing camera FOV)")] 
    private float m_cameraFovScaling = 0.5f;

    [NotNull]
    [SerializeField] 
    [Tooltip("Tool renderers")] 
    private Renderer[] m_renderers = EmptyArray<Renderer>.Value;

    public RuntimeAnimatorController HandsController
    {
        get => m_handsAnimatorController;
        set => m_handsAnimatorController = value;
    }

    public float VerticalFov
    {
        get => m_verticalFov;
        set => m_verticalFov = value;
    }

    public float DepthScale
    {
        get => m_depthScale;
        set => m_depthScale = value;
    }

    public float CameraFovScaling
    {
        get => m_cameraFovScaling;
        set => m_cameraFovScaling = value;
    }
    
    public ArrayReader<Renderer> Renderers
    {
        get => m_renderers;
        // The setter stores the result of value.ToArray(), not the reader itself, while the getter
        // exposes the stored array as an ArrayReader.
        set => m_renderers = value.ToArray();
    }

    private void Reset()
    {
        FindRenderers();
    }
    
    [Button]
    public void FindRenderers()
    {
        m_renderers = FirstPersonUtils.FindRenderers(transform);
    }

    [Validate]
    protected ValidationErrors ValidateRenderers()
    {
        return FirstPersonUtils.ValidateRenderers(transform, m_renderers);
    }
}

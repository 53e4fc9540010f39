/*
 * For one chosen camera, this applies a custom field of view and depth scale to the active tool's
 * and the hands' renderers while that camera renders, then takes them off again. At the start of
 * each render it computes the values, writes them to a shared property block and gives each
 * renderer either that block or a merged copy of its own. It records which renderers were merged
 * in bit fields. At the end of that render, those bits decide whether to zero the two properties
 * or clear the block. The start and end handlers must pair up, because the renderer lists and bits
 * are kept between them.
 */
using JetBrains.Annotations;
using Unity.Burst;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;

/// <summary>
/// Adjust FOV and depth when rendering the tool and hands in first person
/// </summary>
public class PlayerFirstPersonRendering : MonoBehaviour
{
    [NotNull, SerializeField] private Camera m_camera;
    [NotNull, SerializeField] private ToolUser m_user;

    [SerializeField, Tooltip("Vertical field-of-view when rendering empty hands in first person")]
    private float m_verticalFov = 77f;
    [SerializeField, Tooltip("How much FOV scaling to apply to the rendering empty hands in first person (when effects change camera FOV)")]
    private float m_cameraFovScaling = 0.5f;
    [SerializeField, Tooltip("How much to compress depth when rendering empty hands in first person")]
    private float m_depthScale = 0.1f;
        
    public static readonly int FovParameter = Shader.PropertyToID(FovParameterName);
    public static readonly int DepthScaleParameter = Shader.PropertyToID(DepthScaleParameterName);
    public const string FovParameterName = "_CustomFov";
    public const string DepthScaleParameterName = "_CustomDepthScale";

    /// <summary>
    /// These are the last computed values, rewritten at each render start. Until the first render
    /// they are 0, so Awake fills the shared block with zeros.
    /// </summary>
    private float m_effectiveFov;
    private float m_effectiveDepthScale;

    /// <summary>
    /// m_block is shared by every renderer that has no block of its own. m_tmpBlock is scratch
    /// space for reading and merging a renderer's existing block.
    /// </summary>
    private MaterialPropertyBlock m_block;
    private MaterialPropertyBlock m_tmpBlock;
    private ArrayReader<Renderer> m_toolRenderers;
    private ArrayReader<Renderer> m_handsRenderers;
    private ArrayReader<Renderer> m_handsExtraRenderers;

    /// <summary>
    /// Bit i is set when renderer i in the matching list already had a property block, so its other
    /// properties were kept rather than replaced.
    /// </summary>
    private BitField64 m_toolModifiedBlocks;
    private BitField64 m_handsModifiedBlocks;
    private BitField64 m_handsAdditionalBlocks;

    public float DefaultVerticalFov => m_verticalFov;
    public float DefaultFovScaling => m_cameraFovScaling;
    public float DefaultDepthScale => m_depthScale;
    [DisplayPlay]
    public float EffectiveFov => m_effectiveFov;
    [DisplayPlay]
    public float EffectiveDepthScale => m_effectiveDepthScale;

    private void OnValidate()
    {
        // OnValidate can run before Awake, when the block is still null. It writes the stored
        // effective values rather than the edited fields, so inspector edits take effect at the
        // next render start.
        if (m_block != null)
            UpdateBlock(m_block);
    }

    private void Awake()
    {
        m_block = new MaterialPropertyBlock();
        m_tmpBlock = new MaterialPropertyBlock();
        UpdateBlock(m_block);
    }

    private void OnEnable()
    {
        RenderPipelineManager.beginCameraRendering += OnBeginRender;
        RenderPipelineManager.endCameraRendering += OnEndRender;
    }

    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginRender;
        RenderPipelineManager.endCameraRendering -= OnEndRender;
    }

    private void OnBeginRender(ScriptableRenderContext arg1, Camera arg2)
    {
        // The pipeline raises this event for every camera, so only the configured camera is
        // handled.
        if (m_camera == arg2)
            OnCameraBeginRender();
    }

    private void OnEndRender(ScriptableRenderContext arg1, Camera arg2)
    {
        if (m_camera == arg2)
            OnCameraEndRender();
    }

    private void OnCameraBeginRender()
    {
        var tool = m_user.ActiveTool;
        var toolData = tool != null ? tool.FirstPersonData : null;
        CalculateParameters(toolData, m_camera.fieldOfView, m_verticalFov, m_cameraFovScaling, m_depthScale, out m_effectiveFov, out m_effectiveDepthScale);
        // The shared block is refreshed before it is assigned, so renderers without their own
        // block get this frame's values.
        UpdateBlock(m_block);

        // The lists are stored so that end-render reverts the same renderers, even if the tool or
        // hands change in between.
        m_toolRenderers = toolData != null ? toolData.Renderers : EmptyArray<Renderer>.Value;
        m_handsRenderers = m_user.Hands != null ? m_user.Hands.Renderers : EmptyArray<Renderer>.Value;
        m_handsExtraRenderers = m_user.Hands != null ? m_user.Hands.AdditionalRenderers : EmptyArray<Renderer>.Value;

        AssignBlocks(m_toolRenderers, out m_toolModifiedBlocks);
        AssignBlocks(m_handsRenderers, out m_handsModifiedBlocks);
        AssignBlocks(m_handsExtraRenderers, out m_handsAdditionalBlocks);
    }

    private void OnCameraEndRender()
    {
        RevertBlocks(m_toolRenderers, ref m_toolModifiedBlocks);
        RevertBlocks(m_handsRenderers, ref m_handsModifiedBlocks);
        RevertBlocks(m_handsExtraRenderers, ref m_handsAdditionalBlocks);
    }

    private void AssignBlocks(ArrayReader<Renderer> renderers, out BitField64 modifiedBlockBits)
    {
        modifiedBlockBits = default;
        for (int i = 0; i < renderers.Count; i++)
        {
            modifiedBlockBits[i] = AssignBlock(renderers[i]);
        }
    }

    private void RevertBlocks(ArrayReader<Renderer> renderers, ref BitField64 modifiedBlockBits)
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            RevertBlock(renderers[i], modifiedBlockBits[i]);
        }
        // The bits are cleared so stale flags never carry into the next render.
        modifiedBlockBits = default;
    }

    private void UpdateBlock(MaterialPropertyBlock block)
    {
        block.SetFloat(FovParameter, m_effectiveFov);
        block.SetFloat(DepthScaleParameter, m_effectiveDepthScale);
    }

    private void ResetBlock(MaterialPropertyBlock block)
    {
        block.SetFloat(FovParameter, 0);
        block.SetFloat(DepthScaleParameter, 0);
    }

    private bool AssignBlock(Renderer renderer)
    {
        // The existing block is copied, only the two properties are overwritten, and it is set
        // back, so the renderer's other properties survive.
        if (renderer.HasPropertyBlock())
        {
            renderer.GetPropertyBlock(m_tmpBlock);
            UpdateBlock(m_tmpBlock);
            renderer.SetPropertyBlock(m_tmpBlock);
            return true;
        }

        // Returning false tells RevertBlock to clear the block entirely with null.
        renderer.SetPropertyBlock(m_block);
        return false;
    }

    private void RevertBlock(Renderer renderer, bool isModified)
    {
        if (isModified)
        {
            // Keep any other properties that were set
            renderer.GetPropertyBlock(m_tmpBlock);
            // The two properties are set to 0 rather than removed, and the rest of the block stays
            // as it was.
            ResetBlock(m_tmpBlock);
            renderer.SetPropertyBlock(m_tmpBlock);
        }
        else
        {
            renderer.SetPropertyBlock(null);
        }
    }

    /// <summary>
    /// A tool VerticalFov above 0 overrides both the FOV and the scaling, and a DepthScale above 0
    /// overrides the depth. Zero, negative or missing tool data falls back to the defaults. For
    /// example, with default 77, scaling 0.5, camera FOV 100 and options FOV 80, the ratio is 1.25,
    /// the lerp gives 1.125 and the result is 86.625. When the camera FOV equals the options FOV,
    /// the result is the default. Mathf.Lerp clamps its factor, so a scaling outside 0 to 1 acts as
    /// 0 or 1.
    /// </summary>
    private static void CalculateParameters(ToolFirstPersonData toolData, float currentCameraFov, float defaultFov, float defaultFovScaling, float defaultDepthScale, out float fov, out float depthScale)
    {
        if (toolData != null && toolData.VerticalFov > 0)
        {
            defaultFov = toolData.VerticalFov;
            defaultFovScaling = toolData.CameraFovScaling;
        }
        if (toolData != null && toolData.DepthScale > 0)
        {
            defaultDepthScale = toolData.DepthScale;
        }
        fov = defaultFov * Mathf.Lerp(1f, currentCameraFov / Options.Instance.Fov, defaultFovScaling);
        depthScale = defaultDepthScale;
    }
}

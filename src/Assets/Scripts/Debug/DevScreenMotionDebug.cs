/*
 * Draws the camera's motion vectors over the rendered image for debugging, using a URP render pass
 * inserted after post-processing. While the component is enabled it hooks beginCameraRendering.
 * For each camera that renders motion vectors with a UniversalRenderer, it lazily creates the
 * material from the hidden motion-vector shader, pushes the public tuning fields into it and
 * enqueues the pass. With Render Graph the pass reads the frame's motion-vector texture; in
 * compatibility mode it uses the handle read from the renderer's private field through reflection.
 */
using System.Reflection;
using System;
using Unity.Mathematics.Geometry;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

public class DevScreenMotionDebug : MonoBehaviour
{
  private class MotionVectorsDebugPass : ScriptableRenderPass
  {
    public class PassData
    {
      public TextureHandle MotionVectors;
      public TextureHandle ColorTarget;
      public Material Material;
      public int PassIndex;
    };

    public Material Material;
    public RTHandle MotionVectorsTexture;
    public int PassIndex;

    public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
    {
      // The raster pass declares a read of the motion-vector texture and writes to attachment 0 of
      // the active color texture, so Render Graph orders it after the motion vectors exist.
      using var tempFinalRenderPass = renderGraph.AddRasterRenderPass<PassData>("MotionVectorsDebug",
        out PassData pass, m_sampler);

      var resourceData = frameData.Get<UniversalResourceData>();

      pass.Material = Material;
      pass.MotionVectors = resourceData.motionVectorColor;
      pass.Material = Material;
      pass.PassIndex = PassIndex;

      tempFinalRenderPass.SetRenderAttachment(resourceData.activeColorTexture, 0);
      tempFinalRenderPass.UseTexture(resourceData.motionVectorColor);

      tempFinalRenderPass.SetRenderFunc((PassData pass, RasterGraphContext context) =>
      {
        // A scale-bias of (1,1,0,0) samples the whole source with no offset, and PassIndex selects
        // the shader pass, 0 or 1 through Additive.
        Blitter.BlitTexture(context.cmd, pass.MotionVectors, new Vector4(1, 1, 0, 0), pass.Material, pass.PassIndex);
      });
    }

    [Obsolete("This rendering path is for compatibility mode only (when Render Graph is disabled). Use Render Graph API instead.", false)]
    public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
    {
      var cmd = CommandBufferPool.Get();
      using (new ProfilingScope(cmd, m_sampler))
      {
        // In compatibility mode, blits the reflected motion-vector handle onto the camera color
        // target with the same material and pass index.
        Blitter.BlitCameraTexture(cmd, MotionVectorsTexture, renderingData.cameraData.renderer.cameraColorTargetHandle,
          Material, PassIndex);
        context.ExecuteCommandBuffer(cmd);
      }

      CommandBufferPool.Release(cmd);
    }

    private ProfilingSampler m_sampler = new("MotionDebug");
  }

  private static readonly int m_strengthId = Shader.PropertyToID("_Strength");
  private static readonly int m_transparencyId = Shader.PropertyToID("_Transparency");
  private static readonly int m_magnitudeId = Shader.PropertyToID("_Magnitude");
  private static readonly int m_rectId = Shader.PropertyToID("_Rect");

  /// <summary>
  /// Resolved once when the type is first used; the getter reads the private motion-vector handle
  /// of a UniversalRenderer for the Execute path.
  /// </summary>
  private static readonly FieldInfo m_MotionVectorColorField = typeof(UniversalRenderer).GetInstanceField("m_MotionVectorColor");
  private static readonly Func<UniversalRenderer, RTHandle> m_MotionVectorColorFieldGetter = m_MotionVectorColorField.ToGetter<UniversalRenderer, RTHandle>();

  private MotionVectorsDebugPass m_debugPass;

  public float Strength = 500;
  public float Transparency = 0.95f;
  public float Magnitude;
  public Vector4 Rect = new Vector4(0, 0, 1, 1);

  public bool Additive
  {
    // m_debugPass is created in Awake, so this property needs Awake to have run first.
    get => m_debugPass.PassIndex > 0;
    set => m_debugPass.PassIndex = value ? 1 : 0;
  }

  private void Awake()
  {
    m_debugPass = new MotionVectorsDebugPass()
    {
      renderPassEvent = RenderPassEvent.AfterRenderingPostProcessing
    };
  }

  private void OnEnable() => RenderPipelineManager.beginCameraRendering += OnBeginCamera;

  private void OnDisable() => RenderPipelineManager.beginCameraRendering -= OnBeginCamera;

  private void OnBeginCamera(ScriptableRenderContext context, Camera cam)
  {
    // Cameras that do not request motion vectors are skipped, since there is no texture to show.
    if ((cam.depthTextureMode & DepthTextureMode.MotionVectors) == 0)
    {
      return;
    }

    var renderer = cam.GetUniversalAdditionalCameraData().scriptableRenderer as UniversalRenderer;
    if (renderer == null)
    {
      return;
    }

    // Created on the first qualifying camera and reused afterwards.
    if (m_debugPass.Material == null)
    {
      m_debugPass.Material = new Material(Shader.Find("Hidden/Debug/MotionVectors"));
    }

    m_debugPass.Material.SetFloat(m_strengthId, Strength);
    m_debugPass.Material.SetFloat(m_transparencyId, Transparency);
    m_debugPass.Material.SetFloat(m_magnitudeId, Magnitude);
    m_debugPass.Material.SetVector(m_rectId, Rect);
    m_debugPass.MotionVectorsTexture = m_MotionVectorColorFieldGetter.Invoke(renderer);

    // Enqueued once per qualifying camera render, after the material values and texture handle
    // have been refreshed for that camera.
    renderer.EnqueuePass(m_debugPass);
  }
}

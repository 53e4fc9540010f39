// Stand-in for the Universal Render Pipeline (UnityEngine.Rendering.Universal): pipeline assets, renderers, passes, camera
// data and the Bloom override hold their data; passes are queued and never executed.
using System.Collections.Generic;
using UnityEngine.Rendering.RenderGraphModule;

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public enum AntialiasingQuality { Low, Medium, High }
    public enum RenderPassEvent
    {
        AfterRenderingOpaques = 300, AfterRenderingPostProcessing = 600
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        private ScriptableRenderer m_renderer;
        public bool supportsMainLightShadows { get; set; } = true;
        public bool supportsSoftShadows { get; set; } = true;
        public ScriptableRenderer scriptableRenderer => m_renderer ??= new UniversalRenderer();
    }

    public abstract class ScriptableRenderer
    {
        internal readonly List<ScriptableRenderPass> m_activePasses = new List<ScriptableRenderPass>();
        public RTHandle cameraColorTargetHandle { get; internal set; } = new RTHandle { name = "_CameraColorAttachment" };
        /// <summary>
        /// Passes pile up here and the list is never cleared, whereas Unity's renderer clears its
        /// pass queue every frame.
        /// </summary>
        public void EnqueuePass(ScriptableRenderPass pass) => m_activePasses.Add(pass);
    }

    public sealed class UniversalRenderer : ScriptableRenderer
    {
        private RTHandle m_MotionVectorColor = new RTHandle { name = "_MotionVectorTexture" };
    }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; } = RenderPassEvent.AfterRenderingOpaques;
        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
        public virtual void Execute(ScriptableRenderContext context, ref RenderingData renderingData) { }
    }

    public struct CameraData
    {
        public ScriptableRenderer renderer;
    }

    public struct RenderingData
    {
        public CameraData cameraData;
    }

    public class UniversalResourceData : ContextItem
    {
        public TextureHandle activeColorTexture { get; set; }
        public TextureHandle motionVectorColor { get; set; }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
        public bool resetHistory { get; set; }
        public LayerMask volumeLayerMask { get; set; } = 1;
        /// <summary>
        /// Only the quality level's pipeline is read, so this is null when just the Graphics
        /// Settings default pipeline is set, unlike Unity, which falls back to that default.
        /// </summary>
        public ScriptableRenderer scriptableRenderer => (QualitySettings.renderPipeline as UniversalRenderPipelineAsset)?.scriptableRenderer;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.gameObject.TryGetComponent(out UniversalAdditionalCameraData data) ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f, true);
        public BoolParameter highQualityFiltering = new BoolParameter(false);
    }
}

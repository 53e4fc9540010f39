// Stand-in for the Unity engine (UnityEngine.Rendering, UnityEngine.Experimental.Rendering): render pipeline events,
// command buffers, volumes and profiles hold their data and do nothing; no frame is ever rendered, so no event is raised.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
    public enum VertexAttribute { TexCoord0 = 4 }
    public enum RenderQueue { Geometry = 2000, AlphaTest = 2450 }
    public enum CameraEvent { AfterGBuffer = 5 }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering, endCameraRendering;
        public static event Action<ScriptableRenderContext, List<Camera>> endContextRendering;
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public struct ScriptableRenderContext
    {
        /// <summary>
        /// The buffer's recorded commands are neither run nor cleared here; Unity schedules them
        /// for this context.
        /// </summary>
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) { }
    }

    public class CommandBuffer : IDisposable
    {
        internal readonly List<object> m_commands = new List<object>();
        public void Clear() => m_commands.Clear();
        public void Dispose() => m_commands.Clear();
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass = -1) => m_commands.Add((renderer, material, submeshIndex, shaderPass));
        public void EnableShaderKeyword(string keyword) => m_commands.Add(("+", keyword));
        public void SetGlobalFloat(int nameID, float value) => m_commands.Add((nameID, value));
    }

    public static class CommandBufferPool
    {
        /// <summary>
        /// Each call makes a new buffer and Release only clears it; URP's pool hands released
        /// buffers back out for reuse.
        /// </summary>
        public static CommandBuffer Get() => new CommandBuffer();
        public static void Release(CommandBuffer buffer) => buffer.Clear();
    }

    public class ProfilingSampler
    {
        public ProfilingSampler(string name) => this.name = name;
        public string name { get; }
    }

    public struct ProfilingScope : IDisposable
    {
        public ProfilingScope(CommandBuffer cmd, ProfilingSampler sampler) { }
        public void Dispose() { }
    }

    public class RTHandle
    {
        public string name { get; set; }
    }

    public static class Blitter
    {
        public static void BlitTexture(RenderGraphModule.RasterCommandBuffer cmd, RTHandle source, Vector4 scaleBias, Material material, int pass) { }
        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination, Material material, int pass) { }
    }

    public class Volume : Behaviour
    {
        public float weight { get; set; } = 1f;
        public VolumeProfile profile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public VolumeParameter(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }
        public T value { get; set; }
        public bool overrideState { get; set; }
    }

    public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;
        /// <summary>
        /// min is stored but value is never clamped to it; Unity's MinFloatParameter keeps value at
        /// or above min.
        /// </summary>
        public MinFloatParameter(float value, float min, bool overrideState) : base(value, overrideState) => this.min = min;
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat { LDR, HDR }
}

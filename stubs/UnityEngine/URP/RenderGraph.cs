// Stand-in for the render graph (UnityEngine.Rendering.RenderGraphModule): passes record their attachments and render
// function, and are never executed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.RenderGraphModule
{
    public enum AccessFlags { Read = 1, Write = 2 }
    public delegate void BaseRenderFunc<PassData, ContextType>(PassData data, ContextType renderGraphContext) where PassData : class, new();

    public struct TextureHandle
    {
        internal RTHandle m_handle;
        public static implicit operator RTHandle(TextureHandle texture) => texture.m_handle;
    }

    public class RasterCommandBuffer { }

    public class RasterGraphContext
    {
        public RasterCommandBuffer cmd { get; } = new RasterCommandBuffer();
    }

    public abstract class ContextItem { }

    public class ContextContainer
    {
        private readonly Dictionary<Type, ContextItem> m_items = new Dictionary<Type, ContextItem>();
        /// <summary>
        /// A missing type is created and stored here, whereas Unity's Get throws for an item that
        /// was not created first.
        /// </summary>
        public T Get<T>() where T : ContextItem, new() => m_items.TryGetValue(typeof(T), out var item) ? (T)item : Create<T>();
        public T Create<T>() where T : ContextItem, new() { var item = new T(); m_items[typeof(T)] = item; return item; }
    }

    public interface IRasterRenderGraphBuilder : IDisposable
    {
        void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags = AccessFlags.Write);
        void UseTexture(in TextureHandle input, AccessFlags flags = AccessFlags.Read);
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new();
    }

    public class RenderGraph
    {
        private sealed class RasterPass : IRasterRenderGraphBuilder
        {
            public readonly List<(TextureHandle, AccessFlags)> m_textures = new List<(TextureHandle, AccessFlags)>();
            public Delegate m_renderFunc;
            public void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags) => m_textures.Add((tex, flags));
            public void UseTexture(in TextureHandle input, AccessFlags flags) => m_textures.Add((input, flags));
            public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new() => m_renderFunc = renderFunc;
            public void Dispose() { }
        }

        /// <summary>
        /// The pass is stored nowhere and its Dispose does nothing, whereas disposing a Unity
        /// builder adds the pass to the graph.
        /// </summary>
        public IRasterRenderGraphBuilder AddRasterRenderPass<PassData>(string passName, out PassData passData, ProfilingSampler sampler) where PassData : class, new()
        {
            passData = new PassData();
            return new RasterPass();
        }
    }
}

// Stand-in for the Unity engine (Graphics, GL, Gizmos, QualitySettings, RenderSettings): draw calls are accepted and drop
// their geometry; CopyTexture copies pixel arrays; quality and render settings hold their values.
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// Unity draws source into dest; here dest is left unchanged.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        /// <summary>
        /// Only the pixel arrays of two equal-sized Texture2D are copied; any other pair is ignored
        /// here, while Unity also copies to and from RenderTextures.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src is Texture2D s && dst is Texture2D d && s.width == d.width && s.height == d.height) d.SetPixels(s.GetPixels());
        }
    }

    public static class GL
    {
        public const int LINES = 1;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }

    public static class QualitySettings
    {
        private static readonly string[] s_names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static readonly RenderPipelineAsset[] s_pipelines = new RenderPipelineAsset[s_names.Length];
        private static RenderPipelineAsset s_override;
        private static int s_level = 3;

        public static string[] names => (string[])s_names.Clone();
        public static int count => s_names.Length;
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { s_level = Mathf.Clamp(index, 0, count - 1); s_override = null; }
        /// <summary>
        /// Unity returns null for a level without a pipeline asset; here an empty URP asset is
        /// created and cached, so the result is never null.
        /// </summary>
        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index) => s_pipelines[index] ??= ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
        public static RenderPipelineAsset renderPipeline { get => s_override ?? GetRenderPipelineAssetAt(s_level); set => s_override = value; }
        public static float lodBias { get; set; } = 1f;
        public static int vSyncCount { get; set; } = 1;
        public static int globalTextureMipmapLimit { get; set; }
        public static bool streamingMipmapsActive { get; set; }
        public static float streamingMipmapsMemoryBudget { get; set; } = 512f;
        public static float terrainDetailDensityScale { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}

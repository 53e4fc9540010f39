using UnityEngine.Rendering.Universal;

/// <summary>The settings a render quality level comes with, read once per level; non-custom options take them over.</summary>
public struct RenderProfile
{
    public int MipLimit;
    public float LodBias;
    public int Bloom;
    public float GrassDensity;
    public UniversalRenderPipelineAsset Pipeline;
    public int ShadowQuality;
    public int ShadowMode;
    public int SsaoQuality;
}

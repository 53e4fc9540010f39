/*
 * Reads and writes members by name through reflection, including non-public ones, so the options
 * can change render settings that URP does not expose. The extensions use this to switch renderer
 * features on or off, copy SSAO and shadow settings between renderers or assets, set the shadow
 * switches and apply TAA presets to a camera. A name that does not resolve is skipped: Get returns
 * null and Set does nothing.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.Universal;

// The video options reach by name the pipeline settings URP keeps internal; a setting it does not have is left alone.
internal static class RenderSettingsReflection
{
    /// <summary>
    /// Instance members only, public or not; static members are never found.
    /// </summary>
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static object Get(object target, string name)
    {
        var type = target.GetType();
        var property = type.GetProperty(name, Flags);
        // A property wins over a field of the same name; null means neither exists or the value
        // itself is null, and callers cannot tell these apart.
        return property != null ? property.GetValue(target) : type.GetField(name, Flags)?.GetValue(target);
    }

    public static void Set(object target, string name, object value)
    {
        var type = target.GetType();
        var property = type.GetProperty(name, Flags);
        // A read-only property falls through to a field of the same name; when there is neither,
        // nothing is written.
        if (property != null && property.CanWrite)
            property.SetValue(target, value);
        else
            type.GetField(name, Flags)?.SetValue(target, value);
    }

    public static object FindFeature(ScriptableRenderer renderer, string featureType)
    {
        // A null renderer, or a "rendererFeatures" member that is missing or not enumerable, gives
        // null.
        if (renderer != null && Get(renderer, "rendererFeatures") is IEnumerable features)
        {
            foreach (var feature in features)
            {
                // Matches the short type name only, ignoring the namespace, and returns the first
                // match.
                if (feature != null && feature.GetType().Name == featureType)
                    return feature;
            }
        }
        return null;
    }
}

public static class ScripableRendererExtensions
{
    public const string ScreenSpaceAmbientOcclusionRenderFeature = "ScreenSpaceAmbientOcclusion";

    /// <summary>Turns the renderer's feature of the given type on or off.</summary>
    public static void EnableFeature(this ScriptableRenderer renderer, string featureType, bool enable)
    {
        var feature = RenderSettingsReflection.FindFeature(renderer, featureType);
        // Does nothing when the feature or its SetActive method is missing.
        feature?.GetType().GetMethod("SetActive")?.Invoke(feature, new object[] { enable });
    }

    /// <summary>Copies the SSAO feature's settings of this renderer to the other renderer's SSAO feature.</summary>
    public static void CopySsaoSettingsTo(this ScriptableRenderer source, ScriptableRenderer target)
    {
        var from = RenderSettingsReflection.FindFeature(source, ScreenSpaceAmbientOcclusionRenderFeature);
        var to = RenderSettingsReflection.FindFeature(target, ScreenSpaceAmbientOcclusionRenderFeature);
        // Skips the copy when either feature is missing or both lookups found the same feature;
        // the whole "m_Settings" member is assigned in one step.
        if (from != null && to != null && from != to)
            RenderSettingsReflection.Set(to, "m_Settings", RenderSettingsReflection.Get(from, "m_Settings"));
    }
}

public static class UniversalRenderPipelineAssetExtensions
{
    /// <summary>
    /// Read from the source and written to the target in this order; a name the asset lacks reads
    /// as null and is skipped.
    /// </summary>
    private static readonly string[] m_shadowSettings =
    {
        "shadowDistance", "shadowCascadeCount", "cascade2Split", "cascade3Split", "cascade4Split", "cascadeBorder",
        "shadowDepthBias", "shadowNormalBias", "mainLightShadowmapResolution", "additionalLightsShadowmapResolution",
    };

    /// <summary>Copies the shadow quality (distance, cascades, biases, resolutions) to the other asset.</summary>
    public static void CopyShadowSettingsTo(this UniversalRenderPipelineAsset source, UniversalRenderPipelineAsset target)
    {
        if (source == null || target == null || source == target)
            return;

        foreach (var name in m_shadowSettings)
        {
            var value = RenderSettingsReflection.Get(source, name);
            // Null means the name did not resolve, so the target keeps its own value.
            if (value != null)
                RenderSettingsReflection.Set(target, name, value);
        }
    }

    /// <summary>
    /// Each switch is written by name; a missing one leaves that setting unchanged.
    /// </summary>
    public static void SetShadows(this UniversalRenderPipelineAsset asset, bool mainLight, bool additionalLights, bool soft)
    {
        RenderSettingsReflection.Set(asset, "supportsMainLightShadows", mainLight);
        RenderSettingsReflection.Set(asset, "supportsAdditionalLightShadows", additionalLights);
        RenderSettingsReflection.Set(asset, "supportsSoftShadows", soft);
    }
}

/// <summary>Temporal antialiasing settings of a camera (URP's TAA settings), with the presets the options offer.</summary>
public struct TemporalAntialiasing
{
    /// <summary>
    /// Passed as a number and converted to the enum type of the camera's TAA quality member.
    /// </summary>
    public int Quality;
    public float FrameInfluence;
    public float JitterScale;
    public float MipBias;
    public float VarianceClampScale;
    public float ContrastAdaptiveSharpening;

    /// <summary>
    /// The presets differ in Quality and sharpening, which starts at High (0.2) and rises at Ultra
    /// (0.3). Only Ultra sets a mip bias (-0.5). Fields a preset does not set stay 0.
    /// </summary>
    public static readonly TemporalAntialiasing LowPreset = new TemporalAntialiasing { Quality = 1, FrameInfluence = 0.15f, JitterScale = 1f, VarianceClampScale = 0.9f };
    public static readonly TemporalAntialiasing MediumPreset = new TemporalAntialiasing { Quality = 2, FrameInfluence = 0.1f, JitterScale = 1f, VarianceClampScale = 0.9f };
    public static readonly TemporalAntialiasing HighPreset = new TemporalAntialiasing { Quality = 3, FrameInfluence = 0.1f, JitterScale = 1f, VarianceClampScale = 0.9f, ContrastAdaptiveSharpening = 0.2f };
    public static readonly TemporalAntialiasing UltraPreset = new TemporalAntialiasing { Quality = 4, FrameInfluence = 0.1f, JitterScale = 1f, MipBias = -0.5f, VarianceClampScale = 0.9f, ContrastAdaptiveSharpening = 0.3f };
}

public static class UniversalAdditionalCameraDataExtensions
{
    /// <summary>Switches the camera to temporal antialiasing with the given settings.</summary>
    public static void SetTemporalAntialiasing(this UniversalAdditionalCameraData data, TemporalAntialiasing settings)
    {
        // The mode is set even when the TAA settings cannot be reached below.
        data.antialiasing = AntialiasingMode.TemporalAntiAliasing;

        var taa = RenderSettingsReflection.Get(data, "m_TaaSettings");
        if (taa == null)
            return;

        // The enum type comes from the current value, so the int can go through Enum.ToObject;
        // with no current value, quality is left as it is.
        var quality = RenderSettingsReflection.Get(taa, "quality");
        if (quality != null)
            RenderSettingsReflection.Set(taa, "quality", System.Enum.ToObject(quality.GetType(), settings.Quality));
        RenderSettingsReflection.Set(taa, "frameInfluence", settings.FrameInfluence);
        RenderSettingsReflection.Set(taa, "jitterScale", settings.JitterScale);
        RenderSettingsReflection.Set(taa, "mipBias", settings.MipBias);
        RenderSettingsReflection.Set(taa, "varianceClampScale", settings.VarianceClampScale);
        RenderSettingsReflection.Set(taa, "contrastAdaptiveSharpening", settings.ContrastAdaptiveSharpening);
        // Written back because, if the settings are a value type, Get returned a boxed copy and
        // the edits above only reach the camera through this assignment.
        RenderSettingsReflection.Set(data, "m_TaaSettings", taa);
    }
}

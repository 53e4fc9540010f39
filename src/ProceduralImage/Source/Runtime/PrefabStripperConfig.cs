/*
 * Holds static lookup data: two groups of shader property names taken from PaintPatternProperties,
 * and a fixed list of component types held in an ArrayReader. The two string arrays are public
 * non-readonly fields, so any caller can replace or edit them.
 */
using System;
using Rock.Paint;
using Rock.Utility;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using UnityEngine.Rendering;

public static class PrefabStripperConfig
{
    public static string[] ShaderMatrixProperties =
    {
        PaintPatternProperties.ColorTransformName,
        PaintPatternProperties.DecalTransformName,
    };

    public static string[] ShaderVectorArrayProperties =
    {
        PaintPatternProperties.DecalCutoffOverlayWrapXYName,
        PaintPatternProperties.DecalGradientTransformName,
        PaintPatternProperties.DecalTexelSizeName,
    };

    /// <summary>
    /// Lists the Renderer base type together with its subclasses such as MeshRenderer,
    /// SpriteRenderer and SkinnedMeshRenderer.
    /// </summary>
    public static readonly ArrayReader<Type> AllowedComponents = new[]
    {
        typeof(MeshRenderer),
        typeof(Renderer),
        typeof(SpriteRenderer),
        typeof(ParticleSystemRenderer),
        typeof(MeshFilter),
        typeof(Transform),
        typeof(Light),
        typeof(Animator),
        typeof(Terrain),
        typeof(ParticleSystem),
        typeof(SkinnedMeshRenderer),
        typeof(ParentConstraint),
        typeof(RectTransform),
        typeof(PlayableDirector),
        typeof(RendererMaterialProperties),
        typeof(SimpleAnimation),
        typeof(PooledEffectPlayer),
    };
}

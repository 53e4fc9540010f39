/*
 * Blends a skybox material between two textures, with one curve per texture weighing how strongly
 * it shows. Apply picks the two elements with the highest curve values. The strongest goes to
 * _Tex, the runner-up to _Tex2, and _Blend gets the runner-up's share of their combined weight.
 */
using System;
using UnityEngine;


public class IslandTimeSkybox : IslandTimelineElement
{
    [Serializable]
    public struct Element : ICurveElement
    {
        [NotNull]
        public Texture Texture;
        [NotNull]
        public BakedAnimationCurve Curve;

        AnimationCurve ICurveElement.Curve => Curve.Curve;
    }

    [NotNull, SerializeField] private Material m_skybox;
    [SerializeField, Tooltip("How often to update Skybox data, when it's updated too often, GI issues warnings")]
    private float m_updateRate = 5f;
    [SerializeField] private Element[] m_elements = EmptyArray<Element>.Value;

    /// <summary>
    /// Passes when no material is assigned. Otherwise it needs the three properties that
    /// BlendSkybox writes.
    /// </summary>
    [Validate("Invalid skybox material for blending, material must have properties: _Tex, _Tex2, _Blend")]
    protected bool ValidateMaterial =>
        m_skybox == null || m_skybox.HasProperty(m_texId) && m_skybox.HasProperty(m_tex2Id) &&
        m_skybox.HasProperty(m_blendId);

    private static readonly int m_texId = Shader.PropertyToID("_Tex");
    private static readonly int m_tex2Id = Shader.PropertyToID("_Tex2");
    private static readonly int m_blendId = Shader.PropertyToID("_Blend");

    public override void SetCurves()
    {
        SetCurves(m_elements);
    }

    /// <summary>
    /// With m_updateRate 5, the blend is written only on frames whose count is a multiple of 5. A
    /// rate of 0 writes it every frame.
    /// </summary>
    public override void Apply(float stateNormalizedTime, Span<float> curveResults)
    {
        // Updating too often produces warning in GI thread
        if (m_updateRate == 0 || Time.frameCount % m_updateRate == 0)
        {
            float t = FindInterpolator(curveResults, out int i0, out int i1);
            BlendSkybox(m_skybox, m_elements[i0].Texture, m_elements[i1].Texture, t);
        }
    }

    private static void BlendSkybox(Material material, Texture source, Texture target, float t)
    {
        using var _ = new KeepClean(material);
        // A null texture leaves that slot as it was. With no target, _Blend is forced to 0 so only
        // _Tex shows.
        if (source != null)
            material.SetTexture(m_texId, source);
        if (target != null)
        {
            material.SetTexture(m_tex2Id, target);
            material.SetFloat(m_blendId, t);
        }
        else
        {
            material.SetFloat(m_blendId, 0f);
        }
    }

    /// <summary>
    /// Tracks the largest weight in e1 and the second largest in e2 in one pass; a new maximum
    /// pushes the old one down into e2. For weights [0.2, 0.6, 0.3], e1 = (1, 0.6), e2 = (2, 0.3),
    /// and the result is 0.3 / 0.9 ≈ 0.33. Only weights above zero count. With one positive weight
    /// the result is 0. With all zero, both indices stay 0. A weight equal to the maximum lands in
    /// e2, giving 0.5.
    /// </summary>
    private static float FindInterpolator(ReadOnlySpan<float> weights, out int i0, out int i1)
    {
        (int index, float value) e1 = default, e2 = default;
        for (int i = 0; i < weights.Length; i++)
        {
            var w = weights[i];
            if (w > e1.value)
            {
                e2 = e1;
                e1 = (i, w);
            }
            else if (w > e2.value)
            {
                e2 = (i, w);
            }
        }
        i0 = e1.index;
        i1 = e2.index;
        return e2.value > 0f ? e2.value / (e1.value + e2.value) : 0f;
    }
}

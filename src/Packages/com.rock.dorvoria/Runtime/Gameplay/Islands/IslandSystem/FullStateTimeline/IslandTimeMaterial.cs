/*
 * Drives material float and vector properties from timeline curves. SetCurves lays all curves out
 * flat: each scalar's curve first, then four curves per vector in X, Y, Z, W order. Apply reads
 * the results in exactly that order, so the two methods' loops must stay in step. Each property
 * write sits inside a KeepClean scope for that property's material.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;


public class IslandTimeMaterial : IslandTimelineElement
{
    [Serializable]
    public struct ScalarElement
    {
        [MaterialProperty(ShaderPropertyType.Float, ShaderPropertyType.Range)]
        public MaterialProperty Material;
        [NotNull] public BakedAnimationCurve Curve;
    }
    
    [Serializable]
    public struct VectorElement
    {
        [MaterialProperty(ShaderPropertyType.Vector, ShaderPropertyType.Color)]
        public MaterialProperty Material;
        public BakedAnimationCurve CurveX;
        public BakedAnimationCurve CurveY;
        public BakedAnimationCurve CurveZ;
        public BakedAnimationCurve CurveW;
    }

    [SerializeField] private ScalarElement[] m_scalars = EmptyArray<ScalarElement>.Value;
    [SerializeField] private VectorElement[] m_vectors = EmptyArray<VectorElement>.Value;

    public override void SetCurves()
    {
        // With 2 scalars and 3 vectors this gives 2 + 12 = 14 curves. Indices 0–1 are the scalars,
        // 2–5 are the first vector's X to W, and so on.
        m_curveCount = m_scalars.Length + 4 * m_vectors.Length;
        ArrayHelper.EnsureCapacity(ref m_curves, m_curveCount);
        ArrayHelper.EnsureCapacity(ref m_curveResults, m_curveCount);
        int index = 0;
        foreach (ref readonly var element in m_scalars.AsSpan())
        {
            m_curves[index++] = element.Curve.Curve;
        }
        foreach (ref readonly var element in m_vectors.AsSpan())
        {
            m_curves[index++] = element.CurveX.Curve;
            m_curves[index++] = element.CurveY.Curve;
            m_curves[index++] = element.CurveZ.Curve;
            m_curves[index++] = element.CurveW.Curve;
        }
    }

    public override void Apply(float stateNormalizedTime, Span<float> curveResults)
    {
        int index = 0;
        foreach (ref readonly var element in m_scalars.AsSpan())
        {
            ApplyScalar(element.Material, curveResults[index++]);
        }
        foreach (ref readonly var element in m_vectors.AsSpan())
        {
            // C# evaluates arguments left to right, so the four index++ reads take X, Y, Z and W
            // in the order SetCurves stored them.
            var vector = new Vector4(curveResults[index++], curveResults[index++], curveResults[index++], curveResults[index++]);
            ApplyVector(element.Material, vector);
        }
    }
    
    private void ApplyScalar(MaterialProperty material, float value)
    {
        using var _ = new KeepClean(material.Material);
        material.Material.SetFloat(material.PropertyId, value);
    }

    private void ApplyVector(MaterialProperty material, Vector4 value)
    {
        using var _ = new KeepClean(material.Material);
        material.Material.SetVector(material.PropertyId, value);
    }
}

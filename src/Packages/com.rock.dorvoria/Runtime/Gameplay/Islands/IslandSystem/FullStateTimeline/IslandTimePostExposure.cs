/*
 * Sets the weight of each URP Volume to its curve's value at the timeline time. SetCurves
 * registers the curves in array order, so result i always drives m_elements[i].
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;


public class IslandTimePostProcessing : IslandTimelineElement
{
    [Serializable]
    public struct Element : ICurveElement
    {
        [NotNull]
        public Volume UrpVolume;
        [NotNull]
        public BakedAnimationCurve Curve;

        AnimationCurve ICurveElement.Curve => Curve.Curve;
    }

    [SerializeField] private Element[] m_elements = EmptyArray<Element>.Value;

    public override void SetCurves()
    {
        SetCurves(m_elements);
    }

    public override void Apply(float stateNormalizedTime, Span<float> curveResults)
    {
        for (int i = 0; i < m_elements.Length; i++)
        {
            m_elements[i].UrpVolume.weight = curveResults[i];
        }
    }
}

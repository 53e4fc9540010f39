/*
 * Each time Apply runs, copies the value of one curve at the timeline time into the Activity of an
 * IslandSeismicActivity.
 */
using System;
using UnityEngine;


public class IslandTimeSeismicActivity : IslandTimelineElement
{
    [NotNull] [SerializeField] private BakedAnimationCurve m_curve;
    [NotNull] [SerializeField] private IslandSeismicActivity m_seismicActivity;

    public override void SetCurves()
    {
        SetCurves(m_curve.Curve);
    }

    public override void Apply(float stateNormalizedTime, Span<float> curveResults)
    {
        m_seismicActivity.Activity = curveResults[0];
    }
}

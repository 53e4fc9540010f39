/*
 * Cross-fades two sets of reflection probes with one curve. At curve value v, the normal probes
 * get intensity 1 − v and the afterblast probes get v. For example, v = 0.25 gives 0.75 and 0.25.
 */
using System;
using UnityEngine;


public class IslandTimeReflectionProbes : IslandTimelineElement
{
    [SerializeField] private ReflectionProbe[] m_normalProbes = EmptyArray<ReflectionProbe>.Value;
    [SerializeField] private ReflectionProbe[] m_afterblastProbes = EmptyArray<ReflectionProbe>.Value;
    [NotNull] [SerializeField] private BakedAnimationCurve m_curve;

    public override void Apply(float stateNormalizedTime, Span<float> curveResults)
    {
        foreach (var probe in m_normalProbes)
        {
            probe.intensity = 1f - curveResults[0];
        }
        foreach (var probe in m_afterblastProbes)
        {
            probe.intensity = curveResults[0];
        }
    }

    public override void SetCurves()
    {
        SetCurves(m_curve.Curve);
    }
}

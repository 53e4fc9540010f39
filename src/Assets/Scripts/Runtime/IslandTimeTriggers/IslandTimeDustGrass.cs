/*
 * Feeds three island-timeline curves into a grass dust effect.
 */
using System;
using UnityEngine;

public class IslandTimeDustGrass : IslandTimelineElement
{
	[NotNull]
	[SerializeField]
	private DustGrassEffect m_grassDust;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_scale;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_verticalOffset;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_dustAmount;

	public override void SetCurves()
	{
		// This order fixes the result indices Apply reads: 0 scale, 1 vertical offset, 2 dust
		// amount.
		SetCurves(m_scale.Curve, m_verticalOffset.Curve, m_dustAmount.Curve);
	}

	public override void Apply(float stateNormalizedTime, Span<float> curveResults)
	{
		m_grassDust.Scale = curveResults[0];
		m_grassDust.VerticalOffset = curveResults[1];
		m_grassDust.DustAmount = curveResults[2];
	}
}

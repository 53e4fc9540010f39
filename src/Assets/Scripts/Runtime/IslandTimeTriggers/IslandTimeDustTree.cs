/*
 * Maps eight island-timeline curves onto a tree dust effect. SetCurves fixes the order of the
 * curves, and Apply writes each result index to the matching effect property.
 */
using System;
using UnityEngine;

public class IslandTimeDustTree : IslandTimelineElement
{
	[NotNull]
	[SerializeField]
	private DustTreeEffect m_treeDust;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_microdust;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_dust;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_color;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_leafScale;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_dustAmountVariation;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_leafScaleVariation;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_colorVariation;

	[NotNull]
	[SerializeField]
	private BakedAnimationCurve m_slopeScaling;

	public override void SetCurves()
	{
		// Both arrays are reallocated together only when the curve array holds fewer than eight.
		// Otherwise the existing arrays are reused, and m_curveCount marks the eight entries in
		// use.
		if (m_curves.Length < 8)
		{
			m_curves = new AnimationCurve[8];
			m_curveResults = new float[8];
		}
		m_curveCount = 8;
		// Index order must match Apply: 0 microdust, 1 dust, 2 color, 3 leaf scale, 4 to 6 the
		// variations, 7 slope scaling.
		m_curves[0] = m_microdust.Curve;
		m_curves[1] = m_dust.Curve;
		m_curves[2] = m_color.Curve;
		m_curves[3] = m_leafScale.Curve;
		m_curves[4] = m_dustAmountVariation.Curve;
		m_curves[5] = m_leafScaleVariation.Curve;
		m_curves[6] = m_colorVariation.Curve;
		m_curves[7] = m_slopeScaling.Curve;
	}

	public override void Apply(float stateNormalizedTime, Span<float> curveResults)
	{
		m_treeDust.MicrodustAmount = curveResults[0];
		m_treeDust.DustAmount = curveResults[1];
		m_treeDust.Color = curveResults[2];
		m_treeDust.LeafScale = curveResults[3];
		m_treeDust.DustAmountVariation = curveResults[4];
		m_treeDust.LeafScaleVariation = curveResults[5];
		m_treeDust.ColorVariation = curveResults[6];
		m_treeDust.SlopeScaling = curveResults[7];
	}
}

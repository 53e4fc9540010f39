/*
 * Drives any number of mesh dust effects from island-timeline curves. SetCurves flattens five
 * curves per element into the inherited curve arrays, and Apply reads the results back using the
 * same layout.
 */
using System;
using UnityEngine;

public class IslandTimeDustMesh : IslandTimelineElement
{
	[Serializable]
	public struct Element
	{
		[NotNull]
		public DustMeshEffect MeshDust;

		[NotNull]
		public BakedAnimationCurve MicrodustAmount;

		[NotNull]
		public BakedAnimationCurve DustAmount;

		[NotNull]
		public BakedAnimationCurve Color;

		[NotNull]
		public BakedAnimationCurve DustSmoothness;

		/// <summary>
		/// Slope is optional; when it is null its curve entry is null and the effect's slope is
		/// left as it was.
		/// </summary>
		public BakedAnimationCurve Slope;
	}

	private const int CurvesPerElement = 5;

	[SerializeField]
	private Element[] m_elements = EmptyArray<Element>.Value;

	public override void SetCurves()
	{
		// Curves Per element: 5
		m_curveCount = m_elements.Length * 5;
		ArrayHelper.EnsureCapacity(ref m_curves, m_curveCount);
		ArrayHelper.EnsureCapacity(ref m_curveResults, m_curveCount);

		// Fill trigger curves, 5 curves per element
		for (int i = 0; i < m_elements.Length; i++)
		{
			Element element = m_elements[i];
			// Element i owns indices i*5 to i*5+4, e.g. element 2 uses 10 to 14, in the order
			// microdust, dust, color, smoothness, slope.
			m_curves[i * 5] = element.MicrodustAmount.Curve;
			m_curves[i * 5 + 1] = element.DustAmount.Curve;
			m_curves[i * 5 + 2] = element.Color.Curve;
			m_curves[i * 5 + 3] = element.DustSmoothness.Curve;
			m_curves[i * 5 + 4] = ((element.Slope != null) ? element.Slope.Curve : null);
		}
	}

	public override void Apply(float stateNormalizedTime, Span<float> curveResults)
	{
		for (int i = 0; i < m_elements.Length; i++)
		{
			Element element = m_elements[i];
			element.MeshDust.MicrodustAmount = curveResults[i * 5];
			element.MeshDust.DustAmount = curveResults[i * 5 + 1];
			element.MeshDust.Color = curveResults[i * 5 + 2];
			element.MeshDust.DustSmoothness = curveResults[i * 5 + 3];
			if (element.Slope != null)
			{
				element.MeshDust.Slope = curveResults[i * 5 + 4];
			}
		}
	}
}

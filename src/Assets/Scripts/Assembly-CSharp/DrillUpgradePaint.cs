/*
 * Passes paint from a PaintContainer on to the paint elements of whichever drill DrillUpgrade is
 * showing. SetPaintTransform stores the container and caches the drill's PaintElementReference.
 * ApplyPaint sends the pattern and decals to each cached element. When the drill changes after a
 * container has been stored, a new reference is bound to that container and the container is
 * notified.
 */
using UnityEngine;

[ExecuteAlways]
public class DrillUpgradePaint : PaintElementBase
{
	[NotNull]
	[SerializeField]
	private DrillUpgrade m_drillUpgrade;

	private PaintContainer m_container;

	private PaintElementReference m_paintReference;

	/// <summary>
	/// The delegate is created once in the constructor, so the same instance is added and removed
	/// from DrillChanged.
	/// </summary>
	private System.Action m_drillChanged;

	public DrillUpgradePaint()
	{
		m_drillChanged = OnDrillChanged;
	}

	private void Reset()
	{
		TryGetComponent<DrillUpgrade>(out m_drillUpgrade);
	}

	private void OnEnable()
	{
		m_drillUpgrade.DrillChanged += m_drillChanged;
	}

	private void OnDisable()
	{
		m_drillUpgrade.DrillChanged -= m_drillChanged;
	}

	private void OnDrillChanged()
	{
		PaintElementReference paintReference = m_paintReference;
		// Comparing against the previous reference skips the rebinding when the new drill resolves
		// to the same paint reference.
		if (m_container != null && m_drillUpgrade.CurrentDrill.TryCacheComponentSafe(ref m_paintReference) && m_paintReference != paintReference)
		{
			SetPaintTransformChildren(m_container);
			m_container.NotifyPaletteChanged(BitField32.Full);
		}
	}

	public override void SetPaintTransform(PaintContainer container)
	{
		m_container = container;
		if (m_drillUpgrade.CurrentDrill.TryCacheComponentSafe(ref m_paintReference))
		{
			SetPaintTransformChildren(container);
		}
	}

	private void SetPaintTransformChildren(PaintContainer container)
	{
		foreach (PaintElementBase element in m_paintReference.Elements)
		{
			element.SetPaintTransform(container);
		}
	}

	public override void ApplyPaint(PaintPatternRuntime pattern, PaintDecalLayer decalLayer, in Matrix4x4 paintOffset)
	{
		// Nothing is forwarded until a paint reference has been cached from a drill.
		if (!(m_paintReference != null))
		{
			return;
		}
		foreach (PaintElementBase element in m_paintReference.Elements)
		{
			element.ApplyPaint(pattern, decalLayer, in paintOffset);
		}
	}
}

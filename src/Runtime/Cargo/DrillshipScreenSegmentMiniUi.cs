/*
 * A toggle button for one drillship segment index. It labels itself one-based and turns on when
 * its index is the active one. When switched on, it reports its index through an event. It tints
 * itself when segment 0's drill or any exterior module of its wagon is missing or below the damage
 * threshold. A damage flash swaps in a highlight material that a delayed callback removes after a
 * set time, and disabling also clears it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DrillshipScreenSegmentMiniUi : ItemElement<int>
{
	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Duration in seconds to highlight the segment overview when under attack.")]
	private float m_attackHighlightDuration = 2f;

	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Damage level threshold to trigger the damaged highlight of the segment overview.")]
	private float m_moduleDamageThreshold = 0.75f;

	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Color used to highlight the segment overview when damaged.")]
	private Color m_damageColor = Color.red;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private DrillshipScreenUiContext m_ui;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Toggle m_toggle;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI m_segmentText;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Image m_segmentImage;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Material m_attackHighlightMaterial;

	[UnityEngine.SerializeField]
	private UnityEvent<int> m_setActiveSegment;

	/// <summary>
	/// Passed by reference to OnUpdate together with the delayed material reset.
	/// </summary>
	private long m_version;

	private int m_segmentIndex;

	private void OnEnable()
	{
		// SetData skips the tint while the element is inactive, so it is refreshed here.
		UpdateHighlight();
	}

	private void OnDisable()
	{
		m_segmentImage.material = null;
	}

	public void ActivateSegment(bool activate)
	{
		// Only the switch to on is reported, so a toggle turning off sends nothing.
		if (activate)
		{
			m_setActiveSegment.Invoke(m_segmentIndex);
		}
	}

	public override void SetData(in int segmentIndex)
	{
		m_segmentIndex = segmentIndex;
		// Index 0 displays as 1.
		m_segmentText.SetTextValue(segmentIndex + 1);
		if (base.isActiveAndEnabled)
		{
			UpdateHighlight();
		}
	}

	public void SetActiveSegment(int segmentIndex)
	{
		// Only the element whose index equals the reported one ends up on.
		m_toggle.isOn = m_segmentIndex == segmentIndex;
	}

	public void SetDamageHighlight()
	{
		UpdateHighlight();
		m_segmentImage.material = m_attackHighlightMaterial;
		// After m_attackHighlightDuration seconds (2 by default), the callback drops the highlight
		// material again.
		this.OnUpdate(m_attackHighlightDuration, delegate(DrillshipScreenSegmentMiniUi s)
		{
			s.m_segmentImage.material = null;
		}, (DrillshipScreenSegmentMiniUi s) => ref s.m_version);
	}

	public void UpdateHighlight()
	{
		m_segmentImage.color = (IsDamaged() ? m_damageColor : Color.white);
	}

	private bool IsDamaged()
	{
		// No drillship, or an index at or past the wagon count, counts as undamaged.
		if ((bool)m_ui.Drillship && m_segmentIndex < m_ui.Drillship.WagonCount)
		{
			Wagon wagon = m_ui.Drillship[m_segmentIndex].Wagon;
			WagonFirst wagonFirst;
			// Only segment 0 checks the drill, and only when its wagon is a WagonFirst, e.g. a
			// drill level of 0.6 against the 0.75 default threshold marks it damaged.
			if (m_segmentIndex == 0)
			{
				wagonFirst = wagon as WagonFirst;
				if ((object)wagonFirst != null && (!wagonFirst.Drill.IsFunctional || wagonFirst.Drill.Level < m_moduleDamageThreshold))
				{
					return true;
				}
			}
			foreach (GridModule module in wagon.Grid.Modules)
			{
				// Interior modules are ignored; an exterior module counts as damaged when the
				// runtime has no entry for it or its level is below the threshold.
				if (!module.IsInteriorModule && (!m_ui.Runtime.Modules.TryGetValue(module, out var value) || value.Level < m_moduleDamageThreshold))
				{
					return true;
				}
			}
		}
		return false;
	}
}

/*
 * Lays children out in steps: child i is placed at the leading padding plus i times the offset on
 * each axis, optionally in reverse order.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Layout/Offset layout Group", 152)]
public class OffsetLayoutGroup : LayoutGroup
{
	[SerializeField] protected bool m_reverse;
	[SerializeField] protected Vector2 m_Offset = Vector2.zero;

	public override void CalculateLayoutInputHorizontal()
	{
		base.CalculateLayoutInputHorizontal();
		this.CalcAlongAxis(0);
	}

	public override void CalculateLayoutInputVertical()
	{
		this.CalcAlongAxis(1);
	}

	public override void SetLayoutHorizontal()
	{
		this.SetChildrenAlongAxis(0);
	}

	public override void SetLayoutVertical()
	{
		this.SetChildrenAlongAxis(1);
	}

	protected void CalcAlongAxis(int axis)
	{
		float maxValue = axis == 0 ? padding.horizontal : padding.vertical;
		var maxOffset = axis == 0 ? m_Offset.x : m_Offset.y;
		// Preferred size is the padding plus (count - 1) offsets and ignores the children's own
		// sizes; for example 3 children, offset 20 and total padding 10 give 50.
		maxValue += (Mathf.Max(0, rectChildren.Count - 1)) * maxOffset;

		this.SetLayoutInputForAxis(maxValue, maxValue, 0.0f, axis);
	}

	protected void SetChildrenAlongAxis(int axis)
	{
		var newOffset = axis == 0 ? padding.left : padding.top;
		var curOffset = axis == 0 ? m_Offset.x : m_Offset.y;

		for (var i = 0; i < rectChildren.Count; i++)
		{
			// With m_reverse set, the last child takes the first position and the first child the
			// largest offset.
			var prevID = m_reverse ? rectChildren.Count - 1 - i : i;

			var rect = rectChildren[prevID];

			this.SetChildAlongAxis(rect, axis, newOffset + curOffset * i);
		}
	}
}

/*
 * Arranges its RectTransform children in one row, or in a column when isVertical is set. Each
 * child's length along that stacking axis comes from GetSize for its index, while its cross-axis
 * size comes from its own layout values or its sizeDelta. The layout system first calls
 * CalculateLayoutInputHorizontal and CalculateLayoutInputVertical, whose CalcAlongAxis reports
 * min, preferred and flexible totals. It then calls SetLayoutHorizontal and SetLayoutVertical,
 * whose SetChildrenAlongAxis reads those totals back to size and place each child. GetChildSizes
 * gives both passes the same per-child values. In edit mode, Update watches the children's
 * sizeDelta and requests a rebuild when one changes.
 */
using Rock.Arrays;
using Rock.Attributes;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Layout group with fixed size elements
/// </summary>
[AddComponentMenu("Layout/Fixed Layout Group", 151)]
public class FixedLayoutGroup : LayoutGroup
{
	/// <summary>
	/// Gap between consecutive children, applied only on the stacking axis and never before the
	/// first child or after the last.
	/// </summary>
	[SerializeField]
	protected float m_Spacing;

	[SerializeField]
	protected bool m_ChildForceExpandWidth = true;

	[SerializeField]
	protected bool m_ChildForceExpandHeight = true;

	[SerializeField]
	protected bool m_ChildControlWidth = true;

	[SerializeField]
	protected bool m_ChildControlHeight = true;

	[SerializeField]
	protected bool m_ChildScaleWidth = false;

	[SerializeField]
	protected bool m_ChildScaleHeight = false;

	[SerializeField]
	protected bool m_IsVertical = false;
	
	/// <summary>
	/// Spacing between elements
	/// </summary>
	public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
	
	/// <summary>
	/// Whether to force the children to expand to fill additional available horizontal space.
	/// </summary>
	public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { SetProperty(ref m_ChildForceExpandWidth, value); } }
	
	/// <summary>
	/// Whether to force the children to expand to fill additional available vertical space.
	/// </summary>
	public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { SetProperty(ref m_ChildForceExpandHeight, value); } }

	/// <summary>
	/// Whether the layout system should control the width of the children.
	/// </summary>
	public bool childControlWidth { get { return m_ChildControlWidth; } set { SetProperty(ref m_ChildControlWidth, value); } }
	
	/// <summary>
	/// Whether the layout system should control the height of the children.
	/// </summary>
	public bool childControlHeight { get { return m_ChildControlHeight; } set { SetProperty(ref m_ChildControlHeight, value); } }

	/// <summary>
	/// Whether children widths should be scaled
	/// </summary>
	public bool childScaleWidth { get { return m_ChildScaleWidth; } set { SetProperty(ref m_ChildScaleWidth, value); } }
	
	/// <summary>
	/// Whether children heights should be scaled
	/// </summary>
	public bool childScaleHeight { get { return m_ChildScaleHeight; } set { SetProperty(ref m_ChildScaleHeight, value); } }
	
	/// <summary>
	/// Whether the layout is vertical or horizontal
	/// </summary>
	public bool isVertical { get { return m_IsVertical; } set { SetProperty(ref m_IsVertical, value); } }

	/// <summary>
	/// Default size of an element
	/// </summary>
	public float defaultSize
	{
		get => m_DefaultSize;
		// SetProperty marks the layout dirty only when the new value differs from the stored one.
		set => SetProperty(ref m_DefaultSize, value);
	}
	
	/// <summary>
	/// Sizes of elements
	/// </summary>
	public float[] sizes
	{
		get => m_Sizes;
		set => SetProperty(ref m_Sizes, value);
	}


	/// <summary>
	/// Size of an element
	/// </summary>
	[SerializeField]
	protected float m_DefaultSize = 50f;

	/// <summary>
	/// Set sizes of elements
	/// </summary>
	[SerializeField]
	protected float[] m_Sizes = EmptyArray<float>.Value;

	/// <summary>
	/// Length of m_OldSizes, which Update grows when the child count exceeds it.
	/// </summary>
	private int m_Capacity = 10;
	private Vector2[] m_OldSizes = new Vector2[10];

	protected FixedLayoutGroup()
	{}

	/// <summary>
	/// Get size of element
	/// </summary>
	/// <param name="rowIndex"></param>
	/// <returns></returns>
	public float GetSize(int rowIndex) => m_Sizes.At(rowIndex, m_DefaultSize);

	public override void CalculateLayoutInputHorizontal()
	{
		// The base call refreshes rectChildren, which both CalcAlongAxis passes iterate.
		base.CalculateLayoutInputHorizontal();
		CalcAlongAxis(0, m_IsVertical);
	}
	
	public override void CalculateLayoutInputVertical()
	{
		// Skips the base call and relies on the horizontal pass having already refreshed
		// rectChildren this layout cycle.
		CalcAlongAxis(1, m_IsVertical);
	}

	public override void SetLayoutHorizontal()
	{
		SetChildrenAlongAxis(0, m_IsVertical);
	}
	
	public override void SetLayoutVertical()
	{
		SetChildrenAlongAxis(1, m_IsVertical);
	}

	protected void CalcAlongAxis(int axis, bool isVertical)
	{
		float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
		bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
		bool childForceExpandSize = axis == 0 ? childForceExpandWidth : childForceExpandHeight;

		float totalMin = combinedPadding;
		float totalPreferred = combinedPadding;
		float totalFlexible = 0;

		// True on the cross axis; for a horizontal group, axis 0 gives false (children are summed)
		// and axis 1 gives true (the largest child is taken).
		bool alongOtherAxis = (isVertical ^ (axis == 1));
        for (int i = 0; i < rectChildren.Count; i++)
		{
			RectTransform child = rectChildren[i];
			GetChildSizes(child, i, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);

			if (alongOtherAxis)
			{
				// On the cross axis the group needs only its largest child plus padding.
				totalMin = Mathf.Max(min + combinedPadding, totalMin);
				totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
				totalFlexible = Mathf.Max(flexible, totalFlexible);
			}
			else
			{
				// Spacing follows every child; the trailing gap is removed below, so three 50-unit
				// children with spacing 10 and no padding give 180 - 10 = 170.
				totalMin += min + spacing;
				totalPreferred += preferred + spacing;
				totalFlexible += flexible;
			}
		}
		
		if (!alongOtherAxis && rectChildren.Count > 0)
		{
			totalMin -= spacing;
			totalPreferred -= spacing;
		}
		// Keeps preferred from falling below min.
		totalPreferred = Mathf.Max(totalMin, totalPreferred);
		SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
	}

	protected void SetChildrenAlongAxis(int axis, bool isVertical)
	{
		// This is the full rect size, padding included.
		float size = rectTransform.rect.size[axis];
		bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
		bool childForceExpandSize = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
		float alignmentOnAxis = GetAlignmentOnAxis(axis);

		float innerSize, pos;
		bool alongOtherAxis = (isVertical ^ (axis == 1));
		if (alongOtherAxis)
		{
			innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);

			for (int i = 0; i < rectChildren.Count; i++)
			{
				RectTransform child = rectChildren[i];
				GetChildSizes(child, i, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);

				// A child fills the inner size but never less than its min, and never more than
				// its preferred unless it is flexible. For example, inner size 80, min 20,
				// preferred 40: it gets 40, or 80 if flexible.
				float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
				float startOffset = GetStartOffset(axis, requiredSpace);
				if (controlSize)
				{
					SetChildAlongAxis(child, axis, startOffset, requiredSpace);
				}
				else
				{
					// Without size control, the child keeps its sizeDelta and is shifted within
					// its cell by the alignment fraction.
					float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
					SetChildAlongAxis(child, axis, startOffset + offsetInCell);
				}
			}
		}
		else
		{
			pos = axis == 0 ? padding.left : padding.top;
			// With no flexible children and room to spare, the whole run is shifted by the child
			// alignment instead of starting at the padding.
			if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
				pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

			float minMaxLerp = 0;
			// Each stacking-axis child reports min equal to preferred, so these totals match and
			// the lerp stays 0; the guard also prevents division by zero.
			if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
				minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
			
			float scaleFactor = 0;
			if (size > GetTotalPreferredSize(axis))
			{
				if (GetTotalFlexibleSize(axis) > 0)
				{
					// Spare space is shared by flexible weight. For example, size 300, preferred
					// 170 and three force-expanded children give 130 / 3 ≈ 43.3 extra each.
					scaleFactor = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);
				}
			}

			for (int i = 0; i < rectChildren.Count; i++)
			{
				RectTransform child = rectChildren[i];
				GetChildSizes(child, i, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
				
				float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
				childSize += flexible * scaleFactor;

				if (controlSize)
				{
					SetChildAlongAxis(child, axis, pos, childSize);
				}
				else
				{
					float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
					SetChildAlongAxis(child, axis, pos + offsetInCell);
				}
				
				// Advances past this child and its gap, using the computed size even when the
				// child keeps its own sizeDelta.
				pos += childSize + spacing;
			}
		}
	}
	
	private void GetChildSizes(RectTransform child, int childIndex, int axis, bool controlSize, bool childForceExpand,
		out float min, out float preferred, out float flexible)
	{
		// The cross axis uses the child's own values, while the stacking axis uses the fixed size
		// for this index.
		if (isVertical ^ (axis == 1))
		{
			if (!controlSize)
			{
				min = child.sizeDelta[axis];
				preferred = min;
				flexible = 0;
			}
			else
			{
				min = LayoutUtility.GetMinSize(child, axis);
				preferred = LayoutUtility.GetPreferredSize(child, axis);
				flexible = LayoutUtility.GetFlexibleSize(child, axis);
			}
		}
		else
		{
			min = GetSize(childIndex);
			preferred = min;
			flexible = 0;

			if (childForceExpand)
			{
				// Force expand gives each child weight 1, so extra space is split evenly.
				flexible = Mathf.Max(flexible, 1);
			}
		}
	}
	
	/// <summary>
	/// Edit mode does not otherwise notice sizeDelta edits on children, so changes are detected
	/// here and a rebuild is requested.
	/// </summary>
	protected virtual void Update()
	{
		// Dynamically manage capacity of the OldSizes array
		// (all positions filled with zeros on init)
		if (!Application.isPlaying)
		{
			int childCount = transform.childCount;
			if (childCount > m_Capacity)
			{
				// Capacity doubles, or jumps straight to the child count if doubling is too small:
				// 10 with 15 children becomes 20, and 10 with 25 children becomes 25. The new
				// zeroed array makes every child register as changed.
				if (childCount > m_Capacity * 2)
				{
					m_Capacity = childCount;
				}
				else
				{
					m_Capacity *= 2;
				}
				m_OldSizes = new Vector2[m_Capacity];
			}

			bool forceRebuild = false;
			for (int i = 0; i < childCount; i++)
			{
				RectTransform child = transform.GetChild(i) as RectTransform;
				// Children that are not RectTransforms are skipped.
				if (child != null && child.sizeDelta != m_OldSizes[i])
				{
					forceRebuild = true;
					m_OldSizes[i] = child.sizeDelta;
				}
			}
			
			if (forceRebuild)
			{
				LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
			}
		}
	}
}

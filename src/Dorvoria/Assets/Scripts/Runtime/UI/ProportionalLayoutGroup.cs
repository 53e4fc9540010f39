/*
 * A Unity UI LayoutGroup that lines children up in a row, or in a column when m_IsVertical is set.
 * Along that main axis, each child's size comes from m_Sizes by child index, or m_DefaultSize when
 * there is none, instead of from the child's own layout properties. On the cross axis, children
 * are sized from their layout elements or their sizeDelta, as in the stock horizontal and vertical
 * groups. The layout system first calls CalculateLayoutInput* to publish min, preferred and
 * flexible totals, then calls SetLayout* to place children using those totals. In edit mode,
 * Update watches children's sizeDelta and requests a rebuild when any of them changes.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Layout/Proportional Layout Group", 152)]
public class ProportionalLayoutGroup : LayoutGroup
{
    #region Fields
    [SerializeField]
    protected bool m_ChildForceExpandWidth = true;
    [SerializeField]
    protected bool m_ChildForceExpandHeight = true;
    [SerializeField]
    protected bool m_ChildControlWidth = true;
    [SerializeField]
    protected bool m_ChildControlHeight = true;
    [SerializeField]
    protected float m_Spacing = 0;
    [SerializeField]
    protected bool m_ChildScaleWidth = false;
    [SerializeField]
    protected bool m_ChildScaleHeight = false;
    [SerializeField]
    protected bool m_IsVertical = false;
    /// <summary>
    /// Main-axis size for any child index past the end of m_Sizes.
    /// </summary>
    [SerializeField]
    protected float m_DefaultSize = 50f;
    /// <summary>
    /// Main-axis size per child, indexed by the child's position in rectChildren.
    /// </summary>
    [SerializeField]
    protected float[] m_Sizes = EmptyArray<float>.Value;
    /// <summary>
    /// Edit-mode cache size. m_OldSizes holds the last seen sizeDelta for each child index.
    /// </summary>
    private int m_Capacity = 10;
    private Vector2[] m_OldSizes = new Vector2[10];
    #endregion

    #region Properties
    public float spacing
    {
        get { return m_Spacing; }
        set { SetProperty(ref m_Spacing, value); }
    }
    public bool childForceExpandWidth
    {
        get { return m_ChildForceExpandWidth; }
        set { SetProperty(ref m_ChildForceExpandWidth, value); }
    }
    public bool childForceExpandHeight
    {
        get { return m_ChildForceExpandHeight; }
        set { SetProperty(ref m_ChildForceExpandHeight, value); }
    }
    public bool childControlWidth
    {
        get { return m_ChildControlWidth; }
        set { SetProperty(ref m_ChildControlWidth, value); }
    }
    public bool childControlHeight
    {
        get { return m_ChildControlHeight; }
        set { SetProperty(ref m_ChildControlHeight, value); }
    }
    /// <summary>
    /// Whether to scale the child in the horizontal axis when laid out by this layout group.
    /// </summary>
    public bool childScaleWidth
    {
        get { return m_ChildScaleWidth; }
        set { SetProperty(ref m_ChildScaleWidth, value); }
    }

    /// <summary>
    /// Whether to scale the child in the vertical axis when laid out by this layout group.
    /// </summary>
    public bool childScaleHeight
    {
        get { return m_ChildScaleHeight; }
        set { SetProperty(ref m_ChildScaleHeight, value); }
    }

    /// <summary>
    /// Whether this layout group is vertical.
    /// </summary>
    public bool isVertical
    {
        get { return m_IsVertical; }
        set { SetProperty(ref m_IsVertical, value); }
    }

    public float defaultSize 
    { 
        get => m_DefaultSize; 
        set => SetProperty(ref m_DefaultSize, value); 
    }

    public float[] sizes
    {
        get => m_Sizes;
        set => SetProperty(ref m_Sizes, value);
    }
    #endregion

    #region LayoutGroup
    /// <summary>
    /// Returns the size of the row at the given index, or the default size when none is set.
    /// </summary>
    public float GetSize(int rowIndex)
    {
        return m_Sizes.At(rowIndex, m_DefaultSize);
    }
    /// <summary>
    /// Calculate the layout element properties for this layout element along the horizontal axis.
    /// </summary>
    public override void CalculateLayoutInputHorizontal()
    {
        // Only the horizontal pass calls the base, which collects rectChildren. The vertical pass
        // reuses that list because the layout system runs the horizontal pass first.
        base.CalculateLayoutInputHorizontal();
        CalcAlongAxis(0, m_IsVertical);
    }

    /// <summary>
    /// Calculate the layout element properties for this layout element along the vertical axis.
    /// </summary>
    public override void CalculateLayoutInputVertical()
    {
        CalcAlongAxis(1, m_IsVertical);
    }

    /// <summary>
    /// Set the position and size of the child layout elements along the horizontal axis.
    /// </summary>
    public override void SetLayoutHorizontal()
    {
        SetChildrenAlongAxis(0, m_IsVertical);
    }

    /// <summary>
    /// Set the position and size of the child layout elements along the vertical axis.
    /// </summary>
    public override void SetLayoutVertical()
    {
        SetChildrenAlongAxis(1, m_IsVertical);
    }

    protected void CalcAlongAxis(int axis, bool isVertical)
    {
        // Padding seeds the min and preferred totals, so an empty group still reports its padding.
        float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
        bool controlSize = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight);
        bool childForceExpandHere = (axis == 0 ? childForceExpandWidth : childForceExpandHeight);
        float totalMin = combinedPadding;
        float totalPreferred = combinedPadding;
        float totalFlexible = 0;

        // True when this axis is the cross axis: axis 1 in a row, axis 0 in a column.
        bool alongOtherAxis = (isVertical ^ (axis == 1));
        for (int i = 0; i < rectChildren.Count; i++)
        {
            RectTransform child = rectChildren[i];
            GetChildSizes(child, i, axis, controlSize, childForceExpandHere, out float min, out float preferred, out float flexible);

            if (alongOtherAxis)
            {
                // On the cross axis the group needs as much as its largest child, plus padding.
                totalMin = Mathf.Max(min + combinedPadding, totalMin);
                totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                totalFlexible = Mathf.Max(flexible, totalFlexible);
            }
            else
            {
                // On the main axis children add up, with spacing after each one. The trailing
                // spacing is removed below. For example, three 50-unit children with spacing 10
                // give 180, then 170.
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
        // The group's full rect size on this axis, padding included.
        float size = rectTransform.rect.size[axis];
        bool controlSize = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight);
        bool childForceExpandHere = (axis == 0 ? childForceExpandWidth : childForceExpandHeight);
        float alignmentOnAxis = GetAlignmentOnAxis(axis);

        bool alongOtherAxis = (isVertical ^ (axis == 1));
        if (alongOtherAxis)
        {
            // Room left for the child after padding is removed on this cross axis.
            float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                GetChildSizes(child, i, axis, controlSize, childForceExpandHere, out float min, out float preferred, out float flexible);

                // The child gets the inner size, but at least its min and at most its preferred
                // size, or up to the full size when it is flexible. For example, inner 100, min
                // 20, preferred 60 gives 60 if flexible is 0, and 100 otherwise.
                float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                // GetStartOffset places the cell by the group's childAlignment inside the padded
                // area.
                float startOffset = GetStartOffset(axis, requiredSpace);
                if (controlSize)
                    SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                else
                {
                    // When the group doesn't size the child, it keeps its sizeDelta and is shifted
                    // inside the cell by alignment.
                    float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
                    SetChildAlongAxis(child, axis, startOffset + offsetInCell);
                }
            }
        }
        else
        {
            // Children start right after the leading padding.
            float pos = (axis == 0 ? padding.left : padding.top);
            // With no flexible space and room to spare, the whole run is shifted by childAlignment
            // instead of starting at the padding.
            if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
                pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

            float minMaxLerp = 0;
            // The guard avoids dividing by zero. Main-axis min and preferred are equal for every
            // child here, so the totals match and the lerp stays 0.
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

            float itemFlexibleMultiplier = 0;
            // Space beyond the preferred total is shared out in proportion to each child's
            // flexible value.
            if (size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0)
                itemFlexibleMultiplier = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                GetChildSizes(child, i, axis, controlSize, childForceExpandHere, out float min, out float preferred, out float flexible);

                // This is the configured size, since min equals preferred on this axis.
                float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
                childSize += flexible * itemFlexibleMultiplier;
                if (controlSize)
                    SetChildAlongAxis(child, axis, pos, childSize);
                else
                {
                    float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
                    SetChildAlongAxis(child, axis, pos + offsetInCell);
                }

                // Moves the cursor past this child and its spacing for the next one.
                pos += childSize + spacing;
            }
        }
    }
    /// <summary>
    /// Produces one child's min, preferred and flexible size on the given axis. The cross axis
    /// reads the child, and the main axis reads m_Sizes.
    /// </summary>
    private void GetChildSizes(RectTransform child, int childIndex, int axis, bool controlSize, bool childForceExpand,
        out float min, out float preferred, out float flexible)
    {
        if (isVertical ^ (axis == 1))
        {
            if (!controlSize)
            {
                // Without size control, the child's current sizeDelta fixes all three values and
                // makes the child rigid.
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

            // Force expand gives every child a flexible value of at least 1, so it can fill the
            // cross axis.
            if (childForceExpand)
                flexible = Mathf.Max(flexible, 1);
        }
        else
        {
            // With force expand, flexible equals the configured size, so leftover space keeps the
            // ratios. For example, sizes 1 and 3 in 200 units with no spacing or padding:
            // preferred 4, multiplier (200-4)/4 = 49, children 50 and 150.
            min = GetSize(childIndex);
            preferred = min;
            flexible = childForceExpand ? min : 0;
        }
    }
    #endregion

    #region Updates
    protected virtual void Update()
    {
        // Only in edit mode, where layout changes to children are tracked here by polling
        // sizeDelta.
        if (!Application.isPlaying)
        {
            int childCount = transform.childCount;

            //First check if array capacity must be increased
            if (childCount > m_Capacity)
            {
                // Capacity doubles, or jumps straight to the child count when doubling is not
                // enough (10 to 25 children gives 25). The new array starts at zero, so every
                // child with a nonzero sizeDelta counts as changed.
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

            //Track if any changes have been made
            bool isDirty = false;

            //Iterate over children checking if they have been changed
            for (int i = 0; i < childCount; i++)
            {
                RectTransform t = transform.GetChild(i) as RectTransform;
                // Children that are not RectTransforms are skipped, but they still use up their
                // index.
                if (t != null && t.sizeDelta != m_OldSizes[i])
                {
                    isDirty = true;
                    m_OldSizes[i] = t.sizeDelta;
                }
            }

            //If changes occured rebuild the layout
            if (isDirty)
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }
    #endregion
}

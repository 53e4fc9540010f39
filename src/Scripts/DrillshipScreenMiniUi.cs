/*
 * Lays out the mini segment strip as a fixed first element, a collection of middle elements and a
 * fixed last element, and passes the active segment index to each of them. The layout is rebuilt
 * only when the segment count changes. TryGetElement maps a segment index onto these pieces.
 */
using UnityEngine;
using System;

public class DrillshipScreenMiniUi : MonoBehaviour {
    [NotNull, SerializeField] private DrillshipScreenUi m_ui;

    [NotNull, SerializeField] private DrillshipScreenSegmentMiniUi m_firstSegment;
    [SerializeField] private ItemCollection<int, DrillshipScreenSegmentMiniUi> m_middleSegment;
    [NotNull, SerializeField] private DrillshipScreenSegmentMiniUi m_lastSegment;

    /// <summary>
    /// Starting at -1 makes the first call rebuild the layout for any segment count of zero or
    /// more.
    /// </summary>
    private int m_segmentCount = -1;

    public void SetActiveSegment(int activeSegmentIndex) {
        // When changing, we need to position last sibling correctly
        // This can be slow-ish, so don't update every time, instead update only when segment count changes
        if (m_segmentCount != m_ui.SegmentCount) {
            m_segmentCount = m_ui.SegmentCount;

            m_firstSegment.gameObject.SetActive(m_segmentCount > 0);
            m_lastSegment.gameObject.SetActive(m_segmentCount > 1);

            if (m_segmentCount > 0) {
                m_firstSegment.SetData(0);
            }
            
            // The middle count is the total minus the first and last segments, clamped to zero: 5
            // segments give 3, and 1 segment gives 0.
            m_middleSegment.SetData(Math.Max(0, m_segmentCount - 2), 1);

            if (m_segmentCount > 1) {
                m_lastSegment.transform.SetAsLastSibling();
                m_lastSegment.SetData(m_segmentCount - 1);
            }
        }
        
        m_firstSegment.SetActiveSegment(activeSegmentIndex);
        foreach (var element in m_middleSegment.Storage.Elements) {
            element.SetActiveSegment(activeSegmentIndex);
        }
        m_lastSegment.SetActiveSegment(activeSegmentIndex);
    }

    public bool TryGetElement(int segmentIndex, out DrillshipScreenSegmentMiniUi element) {
        if (segmentIndex == 0) {
            element = m_firstSegment;
            return true;
        }
        
        // With a single segment, index 0 is caught above, so the hidden last element is not
        // returned for it.
        if (segmentIndex == m_segmentCount - 1) {
            element = m_lastSegment;
            return true;
        }

        // Segment i maps to middle element i - 1 because the first segment is held separately; for
        // example, segment 2 maps to element 1.
        element = m_middleSegment.Storage.Elements.At(segmentIndex - 1, null);
        return element != null;
    }
}

/*
 * Shows the detail element for the active segment, picking the first, middle or last layout by
 * where the index sits in the drillship. It feeds the screen's active grid to that element and
 * hides the other two. With no drillship, all three are hidden.
 */
using UnityEngine;

public class DrillshipScreenSegmentsUi : MonoBehaviour
{
	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private DrillshipScreenUi m_ui;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private ItemElement<GridContainer> m_firstSegment;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private ItemElement<GridContainer> m_middleSegment;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private ItemElement<GridContainer> m_lastSegment;

	public void SetActiveSegment(int segmentIndex)
	{
		TrainWagons drillship = m_ui.Drillship;
		ItemElement<GridContainer> itemElement = null;
		if ((bool)drillship)
		{
			int wagonCount = drillship.WagonCount;
			// Index 0 wins even for a single-wagon drillship; with 4 wagons, index 3 picks the
			// last layout and indices 1 and 2 the middle one.
			itemElement = ((segmentIndex == 0) ? m_firstSegment : ((segmentIndex == wagonCount - 1) ? m_lastSegment : m_middleSegment));
			itemElement.SetData(m_ui.ActiveGrid);
		}
		// Comparing against the chosen element lets a null choice hide all three.
		m_firstSegment.gameObject.SetActive(m_firstSegment == itemElement);
		m_middleSegment.gameObject.SetActive(m_middleSegment == itemElement);
		m_lastSegment.gameObject.SetActive(m_lastSegment == itemElement);
	}
}

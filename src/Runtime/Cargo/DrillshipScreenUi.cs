/*
 * Tracks which wagon of the drillship from m_ui is the active segment. It raises m_segmentChanged
 * with that index whenever the drillship, its wagon count or the segment holding the active grid
 * changes. Update polls every frame: while wagons exist, it compares the cached state against
 * FindSegmentIndex and calls ShowSegment when anything differs. When the wagons disappear, it
 * clears the cache and reports -1 once, because m_drillship is then null.
 */
using UnityEngine;
using UnityEngine.Events;

public class DrillshipScreenUi : MonoBehaviour
{
	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private DrillshipScreenUiContext m_ui;

	[UnityEngine.SerializeField]
	[UnityEngine.TooltipAttribute("Called when active segment changes, drillship changes or segment count changes")]
	private UnityEvent<int> m_segmentChanged;

	private TrainWagons m_drillship;

	private int m_activeSegment = -1;

	private int m_segmentCount;

	private GridContainer m_activeGrid;

	public TrainWagons Drillship => m_drillship;

	public int SegmentCount => m_segmentCount;

	public int ActiveSegmentIndex => m_activeSegment;

	public GridContainer ActiveGrid => m_activeGrid;

	private void OnDisable()
	{
		m_drillship = null;
		m_activeGrid = null;
	}

	private void Update()
	{
		bool hasWagons = (bool)m_ui.Drillship && m_ui.Drillship.WagonCount > 0;
		if (hasWagons && HasSegmentChanged(m_ui.Drillship, out var newSegmentIndex))
		{
			ShowSegment(newSegmentIndex);
		}
		else if (!hasWagons && (bool)m_drillship)
		{
			m_drillship = null;
			m_activeSegment = -1;
			m_activeGrid = null;
			m_segmentCount = 0;
			m_segmentChanged.Invoke(m_activeSegment);
		}
	}

	public void ShowSegment(int segmentIndex)
	{
		m_drillship = m_ui.Drillship;
		// Clamping keeps the index inside the wagon range, so index 5 with 3 wagons shows wagon 2.
		// WagonCount must be positive, which Update checks before it calls this method.
		m_activeSegment = Mathf.Clamp(segmentIndex, 0, m_drillship.WagonCount - 1);
		m_activeGrid = m_drillship.Wagons[m_activeSegment].Wagon.Grid;
		m_segmentCount = m_drillship.WagonCount;
		m_segmentChanged.Invoke(m_activeSegment);
	}

	private bool HasSegmentChanged(TrainWagons newDrillship, out int newSegmentIndex)
	{
		newSegmentIndex = newDrillship.FindSegmentIndex(m_activeGrid);
		return m_drillship != newDrillship || m_segmentCount != newDrillship.WagonCount || m_activeSegment != newSegmentIndex;
	}
}

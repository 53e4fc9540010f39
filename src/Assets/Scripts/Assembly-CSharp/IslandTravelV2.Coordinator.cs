/*
 * Sorts cell nodes so that nodes whose island level is closest to a reference level come first,
 * with ties broken by squared XZ distance from a reference position. Both references are fields
 * shared by every comparison, so they must be set before sorting.
 */
using System.Collections.Generic;
using Rock;
using UnityEngine;

public class CellNodeComparer : IComparer<CellNode>
{
	private int m_islandLevel;

	private Vector2 m_travelPosition;

	public void SetReferencePosition(Vector2 travelPosition, int islandLevel)
	{
		m_travelPosition = travelPosition;
		m_islandLevel = islandLevel;
	}

	public void SetReferencePosition(CellNode firstNode)
	{
		SetReferencePosition(firstNode.transform.position.GetXZ(), firstNode.IslandLevel);
	}

	int IComparer<CellNode>.Compare(CellNode x, CellNode y)
	{
		// For example, with reference level 2, a node x on level 3 and a node y on level 0 give 1
		// - 2 = -1, so x sorts first whatever the distances.
		int levelDifference = Mathf.Abs(x.IslandLevel - m_islandLevel) - Mathf.Abs(y.IslandLevel - m_islandLevel);
		if (levelDifference != 0)
		{
			return levelDifference;
		}
		float sqrDistanceX = (x.transform.position.GetXZ() - m_travelPosition).sqrMagnitude;
		float sqrDistanceY = (y.transform.position.GetXZ() - m_travelPosition).sqrMagnitude;
		if (sqrDistanceX < sqrDistanceY)
		{
			return -1;
		}
		if (sqrDistanceX > sqrDistanceY)
		{
			return 1;
		}
		return 0;
	}
}

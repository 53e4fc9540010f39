/*
 * A floor slot over a rectangle of grid cells. It works out which cells of the layer at grid
 * height 6 its current subpart supports. UpdateHole turns the subpart's FloorHole into a hole
 * rectangle in slot cell coordinates. It runs on Start and after each SetSubpart, and IsSupporting
 * reads that rectangle. CanSwitchSubpart refuses to remove the floor while any solid interior
 * module at height 6 overlaps the slot.
 */
using UnityEngine;

public class FloorSubpartSlot : SubpartSlot
{
	[SerializeField]
	[NotNull]
	private GridContainer m_grid;

	[SerializeField]
	private Vector2I m_min;

	[SerializeField]
	private Vector2I m_max;

	/// <summary>
	/// The hole rectangle, with its minimum corner inclusive and its maximum exclusive. Equal
	/// corners mean there is no hole.
	/// </summary>
	private Vector2I m_holeMin;

	private Vector2I m_holeMax;

	public Vector2I Min => m_min;

	public Vector2I Max => m_max;

	public Vector2I HoleMin => m_holeMin;

	public Vector2I HoleMax => m_holeMax;

	private void Reset()
	{
		m_grid = GetComponentInParent<GridContainer>();
	}

	private void Start()
	{
		UpdateHole(base.Subpart);
	}

	private void OnDrawGizmosSelected()
	{
		if ((bool)m_grid)
		{
			Gizmos.color = Color.green;
			Gizmos.matrix = m_grid.transform.localToWorldMatrix;
			// The slot outline is drawn just below height 3 in grid-local space, which is grid
			// level 6 times 0.5.
			Vector3 min = new Vector3(m_min.x, 5.8f, m_min.y) * 0.5f;
			Vector3 max = new Vector3(m_max.x, 6f, m_max.y) * 0.5f;
			Gizmos.DrawWireCube((min + max) * 0.5f, max - min);
			// The hole is recomputed here so the editor preview follows the subpart without play
			// mode.
			UpdateHole(base.Subpart);
			if (m_holeMin != m_holeMax)
			{
				Gizmos.color = Color.yellow;
				for (int i = m_min.x; i < m_max.x; i++)
				{
					for (int j = m_min.y; j < m_max.y; j++)
					{
						Vector3I cell = new Vector3I(i, 6, j);
						Color color = (IsSupporting(cell) ? Color.green : Color.red);
						color.a = 0.2f;
						Gizmos.color = color;
						// A flat, translucent half-unit square is drawn at the center of each
						// cell. It is green where the cell is supported and red where it is not.
						Gizmos.DrawCube(((Vector3)cell + new Vector3(0.5f, 0f, 0.5f)) * 0.5f, new Vector3(1f, 0f, 1f) * 0.5f);
					}
				}
			}
		}
	}

	public override bool CanSwitchSubpart(Subpart subpart, out string notificationId)
	{
		if (!base.CanSwitchSubpart(subpart, out notificationId))
		{
			return false;
		}
		// Only removal is blocked: an existing floor being switched to no subpart while something
		// stands on it. Replacing one floor with another is allowed.
		if ((Object)base.Subpart != (Object)null && (Object)subpart == (Object)null && IsSupportingAnything())
		{
			notificationId = "CannotDeconstructFloor";
			return false;
		}
		return true;
	}

	public override Subpart SetSubpart(Subpart prefab)
	{
		Subpart subpart = base.SetSubpart(prefab);
		UpdateHole(subpart);
		return subpart;
	}

	public bool IsSupporting(Vector3I gridPosition)
	{
		if ((Object)base.Subpart == (Object)null)
		{
			return false;
		}
		// Cells inside the hole are never supported.
		if (gridPosition.x >= m_holeMin.x && gridPosition.z >= m_holeMin.y && gridPosition.x < m_holeMax.x && gridPosition.z < m_holeMax.y)
		{
			return false;
		}
		// Only level 6 is supported. The upper bounds here include m_max itself, unlike the hole
		// test above.
		return gridPosition.x >= m_min.x && gridPosition.y == 6 && gridPosition.z >= m_min.y && gridPosition.x <= m_max.x && gridPosition.z <= m_max.y;
	}

	public bool IsSupportingAnything()
	{
		if ((Object)m_grid == (Object)null)
		{
			return false;
		}
		foreach (GridModule module in m_grid.Modules)
		{
			// Only interior modules at level 6 are counted, and modules on the Ghost layer are
			// skipped.
			if (module.IsInteriorModule && module.Position.y == 6 && module.gameObject.layer != Layers.Ghost)
			{
				// The OrientedSize can point in a negative direction, so the minimum and maximum
				// are taken per axis. This gives an ordered footprint.
				Vector3I moduleMin = Vector3I.Min(module.Position, module.Position + module.OrientedSize);
				Vector3I moduleMax = Vector3I.Max(module.Position, module.Position + module.OrientedSize);
				Vector2I min = new Vector2I(moduleMin.x, moduleMin.z);
				Vector2I max = new Vector2I(moduleMax.x, moduleMax.z);
				// The whole slot rectangle is tested, so a module over the hole still counts.
				if (Vector2I.Intersects(m_min, m_max, min, max))
				{
					return true;
				}
			}
		}
		return false;
	}

	private void UpdateHole(Subpart subpart)
	{
		if ((Object)subpart == (Object)null)
		{
			// With no subpart, the hole covers the whole slot, so nothing is supported.
			m_holeMin = m_min;
			m_holeMax = m_max;
		}
		else if (subpart.TryGetComponentSafe<FloorHole>(out var hole))
		{
			// The FloorHole's cells are offset from the slot's minimum corner. With m_min (4,2)
			// and a hole from (1,1) to (3,3), the hole spans (5,3) to (7,5).
			m_holeMin = new Vector2I(m_min.x, m_min.y) + hole.Min;
			m_holeMax = new Vector2I(m_min.x, m_min.y) + hole.Max;
		}
		else
		{
			// A subpart without a FloorHole is solid, so both corners are zero and there is no
			// hole.
			m_holeMin = default(Vector2I);
			m_holeMax = default(Vector2I);
		}
	}
}

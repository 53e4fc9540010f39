/*
 * Marks a rectangle of grid cells that a floor subpart leaves open. Min and Max are given in
 * cells, and each cell is half a world unit.
 */
using UnityEngine;

public class FloorHole : MonoBehaviour
{
	[SerializeField]
	private Vector2I m_min;

	[SerializeField]
	private Vector2I m_max;

	public Vector2I Min => m_min;

	public Vector2I Max => m_max;

	public Bounds Bounds
	{
		get
		{
			// The cell corners are scaled by 0.5 into local units, over a depth from -0.5 to 0.
			// For Min (0,0) and Max (2,4) the result is a center of (0.5,-0.25,1) and a size of
			// (1,0.5,2).
			Vector3 min = new Vector3(m_min.x, -1f, m_min.y) * 0.5f;
			Vector3 max = new Vector3(m_max.x, 0f, m_max.y) * 0.5f;
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.DrawWireCube(Bounds.center, Bounds.size);
	}
}

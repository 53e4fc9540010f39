/*
 * Marks where climbing starts and ends, and draws a line between the two points when the object is
 * selected in the editor.
 */
using UnityEngine;

public class NavMeshLadder : MonoBehaviour
{
	[Tooltip("Bottom position where climbing starts")]
	[NotNull]
	public Transform Bottom;

	[NotNull]
	[Tooltip("Top position where climbing ends")]
	public Transform Top;

	private void OnDrawGizmosSelected()
	{
		if (this.Bottom != null && this.Top != null)
		{
			Gizmos.DrawLine(this.Bottom.position, this.Top.position);
		}
	}
}

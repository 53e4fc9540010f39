/*
 * Snapshot of a quest marker's target and placement, compared with a position tolerance to detect
 * changes. CalculatePosition chooses the point to mark: the mesh bounds center for id "*",
 * otherwise a named marker from GameObjectMarkers chosen relative to a point above the player. It
 * then uses an IMarkerLocation location if there is one, or else the transform position.
 */
using UnityEngine;
using UnityEngine.Networking;

public struct TaskMarkerData
{
	public bool ShowHudMarker => IslandLevel == -1 || Surface;

	public readonly NetworkIdentity Marker;
	public readonly bool Visible;
	public readonly bool Surface;
	public readonly int IslandLevel;

	public Vector3 Position;

	public TaskMarkerData(NetworkIdentity marker, Vector3 position, bool surface, int islandLevel)
	{
		Marker = marker;
		Position = position;
		Visible = true;
		Surface = surface;
		IslandLevel = islandLevel;
	}

	public static bool NearEqual(in TaskMarkerData first, in TaskMarkerData second, float maxDist = 0.001f)
	{
		return
			first.Marker == second.Marker &&
			first.Visible == second.Visible &&
			first.Surface == second.Surface &&
			first.IslandLevel == second.IslandLevel &&
			first.Position.NearEqual(second.Position, maxDist);
	}

	public static Vector3 CalculatePosition(Transform target, string markerId, Vector3 playerPosition)
	{
		if (markerId == "*")
		{
			return target.TransformPoint(target.gameObject.CalculateMeshBounds().center);
		}

		if (target.TryGetComponentSafe(out GameObjectMarkers markers))
		{
			var eyePosition = playerPosition + Vector3.up * 2f;
			// Falls back to the target itself when no marker matches the id.
			target = markers[markerId, eyePosition] ?? target;
		}

		return target.TryGetComponent(out IMarkerLocation markerLocation) ? markerLocation.Location : target.position;
	}
}

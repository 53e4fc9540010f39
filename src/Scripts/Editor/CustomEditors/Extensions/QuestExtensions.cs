/*
 * Gives quest tasks their icons, map markers and reachability queries. Every marker overload ends
 * in GetMarkerInternal, which takes the player's position from QuestActions.Context and wraps the
 * computed position in a TaskMarkerData; a null target yields a default value instead.
 * GetMarkerWaypoint picks a waypoint with GetNextWaypoint and marks it like a static object.
 * Reachability queries combine the player's reachable set from QuestPlayerBinding.Current, or
 * DrillshipReachability's always-reachable sets when there is none, with the quest's allowed area.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static class QuestExtensions
{
	/// <summary>
	/// Falls back in this order: the argument selected by IconOverride, used when the value lies in
	/// 0 to 3 and that argument yields an icon; then the description's own icon; then the quest's
	/// icon. A missing description goes straight to the quest icon.
	/// </summary>
	public static Sprite GetIcon(this in TaskActionData action, QuestRuntime quest)
	{
		if (action.TaskDescription == null)
		{
			return quest.Quest.Icon;
		}

		if ((int)action.TaskDescription.IconOverride >= 0
		    && (int)action.TaskDescription.IconOverride <= 3
		    && action.GetArgument((int)action.TaskDescription.IconOverride).TryGetIcon(out var icon))
		{
			return icon;
		}

		if (action.TaskDescription.Icon != null)
		{
			return action.TaskDescription.Icon;
		}

		return quest.Quest.Icon;
	}

	private static TaskMarkerData GetMarkerInternal(string markerId, NetworkIdentity marker, Transform transform, bool surface, int islandLevel)
	{
		// Without a player the reference point is the world origin.
		Vector3 player = QuestActions.Context.Player ? QuestActions.Context.Player.transform.position : Vector3.zero;
		var position = TaskMarkerData.CalculatePosition(transform, markerId, player);
		return new TaskMarkerData(marker, position, surface, islandLevel);
	}

	public static TaskMarkerData GetMarker(string markerId, NetworkIdentity target, bool surface, int islandLevel)
	{
		return target ? GetMarkerInternal(markerId, target, target.transform, surface, islandLevel) : default;
	}

	/// <summary>
	/// Without explicit values the marker counts as on the surface and takes the island level found
	/// at the target's position.
	/// </summary>
	public static TaskMarkerData GetMarker(string markerId, NetworkIdentity target)
	{
		return target ? GetMarkerInternal(markerId, target, target.transform, true, Island.Current.Levels.GetIslandLevel(target.transform.position)) : default;
	}

	public static TaskMarkerData GetMarkerStatic(string markerId, GameObject target, bool surface, int islandLevel)
	{
		return target ? GetMarkerInternal(markerId, null, target.transform, surface, islandLevel) : default;
	}

	public static TaskMarkerData GetMarkerStatic(string markerId, GameObject target)
	{
		return target ? GetMarkerInternal(markerId, null, target.transform, true, Island.Current.Levels.GetIslandLevel(target.transform.position)) : default;
	}

	public static TaskMarkerData GetMarker(this TaskDescription desc, NetworkIdentity target)
	{
		return GetMarker(desc ? desc.MarkerId : string.Empty, target);
	}

	public static TaskMarkerData GetMarkerStatic(this TaskDescription desc, GameObject target)
	{
		return GetMarkerStatic(desc ? desc.MarkerId : string.Empty, target);
	}

	public static TaskMarkerData GetMarkerUnderground(this TaskDescription desc, GameObject target, int islandLevel)
	{
		return GetMarkerStatic(desc ? desc.MarkerId : string.Empty, target, false, islandLevel);
	}

	public static TaskMarkerData GetMarkerHudOnly(this TaskDescription desc, NetworkIdentity target)
	{
		return GetMarker(desc ? desc.MarkerId : string.Empty, target, false, -1);
	}

	public static TaskMarkerData GetMarkerWaypoint(this ArrayReader<Transform> waypointPath, string markerId = "", float switchAheadDistance = 4f)
	{
		var waypoint = GetNextWaypoint(QuestActions.Context.Player.transform.position, waypointPath, switchAheadDistance);
		return waypoint ? GetMarkerStatic(markerId, waypoint.gameObject) : default;
	}

	public static string GetMarkerId(this TaskDescription desc)
	{
		if (!desc)
		{
			return string.Empty;
		}
		return desc.MarkerId;
	}

	/// <summary>
	/// Returns null for an empty path and the only point for a one-point path. Otherwise the
	/// segment nearest the player decides the result.
	/// </summary>
	public static GameObject GetNextWaypoint(Vector3 player, ArrayReader<Transform> path, float switchAheadDistance = 4f)
	{
		if (path.Count == 0)
		{
			return null;
		}
		if (path.Count == 1)
		{
			return path[0].gameObject;
		}

		var distSqr = switchAheadDistance * switchAheadDistance;

		int closestSegment = -1;
		var closestDistSqr = float.MaxValue;
		var closestPoint = Vector3.zero;
		var lastT = 0f;
		// Each segment's point nearest the player comes from clamping t into 0..1. The strict
		// comparison keeps the earlier segment on ties, and lastT keeps the winner's unclamped t.
		for (int i = 0; i < path.Count - 1; i++)
		{
			var a = path[i].position;
			var b = path[i + 1].position;
			var t = Collisions.PointLineInterpolator(ref a, ref b, ref player);
			var point = a + (b - a) * Mathf.Clamp01(t);
			var d = (point - player).sqrMagnitude;
			if (d < closestDistSqr)
			{
				closestSegment = i;
				closestDistSqr = d;
				closestPoint = point;
				lastT = t;
			}
		}

		// An unclamped t at or below zero puts the player at or before the segment start. The
		// start is returned while the player is farther than switchAheadDistance from it.
		if (lastT <= 0)
		{
			if ((player - closestPoint).sqrMagnitude > distSqr)
			{
				return path[closestSegment].gameObject;
			}
		}

		// Near the segment end the target moves one point further, unless that end is the last
		// point. Example with distance 4 (distSqr 16) on path A, B, C, nearest point on A–B: being
		// 3 units from B gives 9 < 16 and segment 0 < 1, so C is returned; at 5 units the value is
		// 25, so B is returned.
		if ((player - path[closestSegment + 1].transform.position).sqrMagnitude < distSqr && closestSegment < path.Count - 2)
		{
			return path[closestSegment + 2].gameObject;
		}
		return path[closestSegment + 1].gameObject;
	}

	public static bool SkipCondition(this Task task)
	{
		return task.TryCast<Task, IQuestSkipCondition>(out var skip) && skip.SkipCondition();
	}

	public static bool IsNodeReachable(this Quest quest, CellNode node)
	{
		// A null quest, or one without an allowed area, only needs the node to be in the reachable
		// set.
		var allowedArea = quest != null ? quest.AllowedArea : null;
		var reachable = QuestPlayerBinding.Current.Reachability;
		var reachableNodes = reachable != null ? reachable.ReachableNodes : DrillshipReachability.AlwaysReachableNodes;
		return reachableNodes.Contains(node) && (allowedArea == null || allowedArea.CellNodeLookup.Contains(node));
	}

	public static HashSetIntersectEnumerator<CellNode> GetReachableNodes(this Quest quest)
	{
		var allowedArea = quest != null ? quest.AllowedArea : null;
		var allowedNodes = allowedArea != null ? allowedArea.CellNodeLookup : default;
		var reachable = QuestPlayerBinding.Current.Reachability;
		var reachableNodes = reachable != null ? reachable.ReachableNodes : DrillshipReachability.AlwaysReachableNodes;
		return reachableNodes.Intersect(allowedNodes);
	}

	public static HashSetIntersectEnumerator<DepositLocationSurface> GetReachableDeposits(this Quest quest)
	{
		var allowedArea = quest != null ? quest.AllowedArea : null;
		var allowedNodes = allowedArea != null ? allowedArea.DepositLookup : default;
		var reachable = QuestPlayerBinding.Current.Reachability;
		var reachableNodes = reachable != null ? reachable.ReachableDeposits : DrillshipReachability.AlwaysReachableDeposits;
		return reachableNodes.Intersect(allowedNodes);
	}

	public static void GetReachableLandingSites(this QuestRuntime runtime, HashSet<LandingSite> result) => runtime.Quest.GetReachableLandingSites(result);

	/// <summary>
	/// Adds to result without clearing it, so entries from earlier calls stay, and the set absorbs
	/// duplicates. The current landing site's node adds its sites even when the quest is null.
	/// </summary>
	public static void GetReachableLandingSites(this Quest quest, HashSet<LandingSite> result)
	{
		if (quest != null)
		{
			foreach (var node in quest.GetReachableNodes())
			{
				foreach (var site in node.LandingSites)
				{
					result.Add(site);
				}
			}
		}

		var currentSite = QuestPlayerBinding.Current.CurrentLandingSite;
		if (currentSite != null)
		{
			foreach (var site in currentSite.Node.LandingSites)
			{
				result.Add(site);
			}
		}
	}
}

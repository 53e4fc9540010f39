/*
 * Scene-wide singleton that holds reachability groups, sums their version counters so callers can
 * tell when any group was enabled or disabled, and offers editor checks that the scene's cell
 * nodes are covered by the groups' areas. Awake claims the static Instance slot and OnDestroy
 * clears it. A second instance only logs an error and leaves Instance pointing at the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestReachability : MonoBehaviour
{
	public static QuestReachability Instance;

	[NotNull]
	[SerializeField]
	private QuestReachabilityGroup[] m_groups = EmptyArray<QuestReachabilityGroup>.Value;

	/// <summary>
	/// This is recomputed on every read, not cached. It is the sum of the groups' counters, so any
	/// enable or disable raises it.
	/// </summary>
	public int Version => CalculateVersion();

	public ArrayReader<QuestReachabilityGroup> Groups => m_groups;

	[Validate("Reachable Nodes (derived from Reachable Areas) must not be duplicated across QuestReachabilityGroups")]
	public bool ValidateDisjunction => m_groups.Where((QuestReachabilityGroup g) => g != null).SelectMany((QuestReachabilityGroup g) => g.Areas).Where((QuestArea a) => a != null)
		.SelectMany((QuestArea a) => a.CellNodeLookup)
		.HasUniqueElements();

	[Validate("Groups array must have unique elements")]
	public bool ValidateDuplicates => m_groups.HasUniqueElements();

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Debug.LogError("Multiple instances of QuestReachability encountered");
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		else
		{
			Debug.LogError("Multiple instances of QuestReachability encountered");
		}
	}

	private int CalculateVersion()
	{
		int version = 0;
		foreach (QuestReachabilityGroup questReachabilityGroup in m_groups)
		{
			version += questReachabilityGroup.Version;
		}
		return version;
	}

	[Validate]
	public ValidationErrors ValidateCompleteness()
	{
		string missingNodes = string.Empty;
		// Collects every non-null node covered by any group into a set, so the per-node Contains
		// check below is a hash lookup.
		HashSet<CellNode> cellNodes = (from n in m_groups.Where((QuestReachabilityGroup g) => g != null).SelectMany((QuestReachabilityGroup s) => s.Areas).Where((QuestArea a) => a != null)
				.SelectMany((QuestArea a) => a.CellNodeLookup)
			where n != null
			select n).ToHashSet();
		foreach (CellNode instance in CellNode.Instances)
		{
			if (!cellNodes.Contains(instance))
			{
				missingNodes += "\n";
				missingNodes = missingNodes + instance.transform.GetPath() + "/" + instance.GetType().Name;
			}
		}
		if (missingNodes.Length > 0)
		{
			return "Cell Nodes (derived from Reachable Areas) from all QuestReachabilityGroups must contain all cell nodes in the scene.\nMissing cell nodes:\n" + missingNodes;
		}
		return ValidationErrors.None;
	}
}

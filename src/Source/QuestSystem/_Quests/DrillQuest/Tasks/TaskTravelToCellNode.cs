/*
 * Gets the player's drillship to any landing site of a cell node by building a list of candidate
 * sites and handing it to the travel task. Overloads take a landing site, a node, or a node plus a
 * reference position; the last one does the work. A free site is travelled to directly, while an
 * occupied one sends the player to its node instead. No drillship means no progress.
 */
using UnityEngine;
using Reactor.Quests;
using Rock.Serialization;
using Rock.Diagnostics;
using System.Collections.Generic;
using System;


/// <summary> Runtime-only task, which makes player get to the CellNode of any LandingSite. </summary>
public class TaskTravelToCellNode : TaskScript<TaskTravelToCellNode.Data>
{
	public struct Data
	{
		public CellNode DestinationNode;
		public Vector3 ReferencePosition;
	}

	/// <summary>
	/// Static comparer and list, shared by all instances; the comparer's reference position is set
	/// right before each sort.
	/// </summary>
	private static LandingSiteComparer m_tmpComparer = new LandingSiteComparer();
	private static List<LandingSite> m_tmpLandingSites = new List<LandingSite>(16);

	[NotNull]
	[SerializeField]
	private TaskTravel m_taskTravel = null;

	[NotNull]
	[SerializeField]
	private TaskDescription m_allSitesBlocked;


	protected override bool OnUpdateProgress(in Data args)
	{
		return UpdateProgress(args.DestinationNode, args.ReferencePosition);
	}

	public bool UpdateProgress(LandingSite destination)
	{
		// A free site is the destination itself; an occupied one falls back to any site of its
		// node, ranked from the site's position.
		if (destination.Train == null)
		{
			if (QuestPlayerBinding.Current.Drillship == null)
			{
				return false;
			}
			using (m_tmpLandingSites.Temporary())
			{
				m_tmpLandingSites.Add(destination);
				return m_taskTravel.UpdateProgress(m_tmpLandingSites);
			}
		}
		return UpdateProgress(destination.Node, destination.transform.position);
	}

	public bool UpdateProgress(CellNode destination)
	{
		if (QuestPlayerBinding.Current.Drillship == null)
		{
			return false;
		}
		// Without a given reference, sites are ranked from the drillship's current position.
		return UpdateProgress(destination, QuestPlayerBinding.Current.Drillship.transform.position);
	}

	public bool UpdateProgress(CellNode destination, in Vector3 referencePosition)
	{
		if (QuestPlayerBinding.Current.Drillship == null || destination == null)
		{
			return false;
		}
		// Already standing on any site of the node counts as arrived.
		if (QuestPlayerBinding.Current.CurrentLandingSite != null && QuestPlayerBinding.Current.CurrentLandingSite.Node == destination)
		{
			return true;
		}

		using (m_tmpLandingSites.Temporary())
		{
			foreach (LandingSite site in destination.LandingSites)
			{
				if (site.Train == null)
				{
					m_tmpLandingSites.Add(site);
				}
			}

			// When every site of the node is taken, the player is told so instead of travelling.
			if (m_tmpLandingSites.Count == 0)
			{
				Actions.Add(m_allSitesBlocked, Progress.False);
				return false;
			}
			m_tmpLandingSites.AddRange(destination.LandingSites.GetEnumerator());

			// The comparer ranks sites by the reference position, so the travel task's order
			// follows it.
			m_tmpComparer.ReferencePosition = referencePosition;
			m_tmpLandingSites.Sort(m_tmpComparer);

			return m_taskTravel.UpdateProgress(m_tmpLandingSites);
		}
	}
}

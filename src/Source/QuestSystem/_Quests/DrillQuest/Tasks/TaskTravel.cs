/*
 * Guides the player's train to one of a list of landing sites. It completes once the train is
 * deployed and finished at a listed site, and the same check lets the quest skip the task.
 * Otherwise it waits for the island to be safe, or for a trip already heading to a listed surface
 * site. It then picks a destination and hints the next step for the train's state: go underground,
 * open the travel map, or steer toward a level link or the site on the map.
 */
using System.Collections.Generic;
using System.Linq;
using Reactor.Quests;
using Rock.Collections;
using Rock.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;


/// <summary> Task requires player to travel to any of given landing sites, using local wagon control panel, travel map or helper dron. </summary>
public class TaskTravel : TaskScriptList<LandingSite>, IQuestSkipCondition
{
	[NotNull]
	[SerializeField]
	private List<ItemDefinition> m_controlPanel = null;

	[NotNull]
	[FormerlySerializedAs("m_travelAction")]
	[SerializeField]
	private TaskDescription m_goUnderground;

	[NotNull]
	[SerializeField]
	private TaskDescription m_goUndergroundCore = null;

	[NotNull]
	[SerializeField]
	private TaskDescription m_waitForUnderground = null;

	[NotNull]
	[SerializeField]
	private TaskDescription m_openTravelMap;

	[NotNull]
	[SerializeField]
	private TaskDescription m_openTravelMapCore = null;

	[NotNull]
	[SerializeField]
	private TaskDescription m_travelMapAction = null;

	[NotNull]
	[SerializeField]
	private TaskDescription m_travelWaitAction;


	/// <summary>
	/// Uses the configured root sites rather than runtime arguments, with the same test as the
	/// completion check.
	/// </summary>
	bool IQuestSkipCondition.SkipCondition()
	{
		Train train = DorvoriaQuestContext.PlayerBinding.Train;
		return GetRootArguments().Contains(train.Location) && train.HasFinished && train.State == TrainState.Deploy;
	}

	protected override bool OnUpdateProgress(in List<LandingSite> sites)
	{
		Train train = DorvoriaQuestContext.PlayerBinding.Train;
		if (sites.Contains(train.Location) && train.HasFinished && train.State == TrainState.Deploy)
		{
			return true;
		}

		if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.IslandSafe))
		{
			return false;
		}

		// A trip already bound for a listed site's surface only needs waiting.
		if (sites.Contains(train.Target) && train.TargetSurface && !train.HasFinished)
		{
			Actions.Add(m_travelWaitAction, new TaskActionArgument(train.Target), Progress.False);
			return false;
		}

		// A free site is preferred, so the hints point at where the train can actually land.
		LandingSite destination = FindSite(sites);
		if (train.State == TrainState.Travel)
		{
			bool isOnBoard = false;
			// The player is on board when their object is among the drill's active users; only
			// then can the travel map itself be used.
			if (train.TryGetDrill(out var drill) && drill.TryGetComponent<ActiveUsers>(out var activeUsers))
			{
				foreach (NetworkReference<User> user in activeUsers.Users)
				{
					if (user.GameObject == DorvoriaQuestContext.PlayerBinding.Player.gameObject)
					{
						isOnBoard = true;
						break;
					}
				}
			}

			if (isOnBoard)
			{
				// On a different level, the player is sent to the level link nearest both ends,
				// one level step at a time.
				if (train.TravelLevel != destination.IslandLevel)
				{
					IslandLevelLink link = FindClosestLink(train.TravelPosition, destination.TravelPosition, train.TravelLevel, destination.IslandLevel);

					TaskMarkerData marker = QuestExtensions.GetMarkerUnderground(m_travelMapAction, link.gameObject, train.TravelLevel);
					Actions.Add(m_travelMapAction, link, Progress.False, marker);
				}
				else
				{
					TaskMarkerData marker = QuestExtensions.GetMarkerUnderground(m_travelMapAction, destination.gameObject, destination.IslandLevel);
					Actions.Add(m_travelMapAction, destination, Progress.False, marker);
				}
			}
			else
			{
				// Without a control panel module, the hint points to the drillship's first
				// segment.
				GridModule controlPanel = GetControlPanel();
				if (controlPanel != null)
				{
					Actions.Add(m_openTravelMap, destination, Progress.False, controlPanel.netIdentity);
				}
				else
				{
					TaskMarkerData marker = QuestExtensions.GetMarkerHudOnly(m_openTravelMapCore, DorvoriaQuestContext.PlayerBinding.FirstSegment);
					Actions.Add(m_openTravelMapCore, destination, Progress.False, marker);
				}
			}
		}
		else if (train.State == TrainState.Underground && !train.HasFinished)
		{
			Actions.Add(m_waitForUnderground, destination, Progress.False);
		}
		else
		{
			GridModule controlPanel = GetControlPanel();
			if (controlPanel != null)
			{
				Actions.Add(m_goUnderground, destination, Progress.False, controlPanel.netIdentity);
			}
			else
			{
				Actions.Add(m_goUndergroundCore, destination, Progress.False, DorvoriaQuestContext.PlayerBinding.FirstSegment);
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the link joining the train's level to the next level toward the target, minimising the
	/// distance from train to link plus link to target.
	/// </summary>
	private IslandLevelLink FindClosestLink(Vector2 playerPosition, Vector2 targetPosition, int trainLevel, int targetLevel)
	{
		// we should find the closest link. Links from this level will connect playerPosition with targetPosition, 
		// so, use link.distance(playerPosition) + link.distance(targetPosition) == minimum


		int linkLevelTop = targetLevel > trainLevel ? trainLevel : trainLevel - 1;
		IslandLevelLink result = null;
		float resultDistance = float.MaxValue;
		foreach (IslandLevelLink link in IslandLevelLink.Instances)
		{
			float distance = Vector2.Distance(link.TravelPosition, playerPosition) + Vector2.Distance(link.TravelPosition, targetPosition);
			if (link.TopLevel == linkLevelTop && link.BottomLevel == linkLevelTop + 1 && distance < resultDistance)
			{
				result = link;
				resultDistance = distance;
			}
		}
		// Stays null when no link joins those two levels.
		return result;
	}

	/// <summary>
	/// Returns the first site with no train on it, else the first site in the list.
	/// </summary>
	private LandingSite FindSite(List<LandingSite> sites)
	{
		foreach (LandingSite site in sites)
		{
			if (site.Train == null)
			{
				// this sites is free, so here we go!
				return site;
			}
		}
		// if there no free sites, return first from the list
		return sites.At(0);
	}

	private GridModule GetControlPanel()
	{
		// Looks for a module built from any of the control panel items, passing the player's
		// transform.
		return ModuleHelper.FindModule(DorvoriaQuestContext.PlayerBinding.Facility, m_controlPanel, Quest.Player.transform);
	}
}

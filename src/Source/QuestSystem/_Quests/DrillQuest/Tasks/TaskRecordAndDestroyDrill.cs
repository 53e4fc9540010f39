/*
 * Picks an enemy drillship's drill as the target and walks the player through reaching it,
 * destroying its spawner modules, optionally photographing it and destroying the drill itself.
 * Each update rescans the reachable landing sites and chooses the drill closest to the player's
 * drillship travel position, preferring drills near any player. It then runs the sub-tasks in a
 * fixed order: travel, approach, spawner destroy, camera, drill destroy. The update stops at the
 * first unfinished step. Only that step's hints are added.
 */
using System.Collections.Generic;
using Reactor.Localization.Text;
using Reactor.Quests;
using Rock.Diagnostics;
using UnityEngine;


/// <summary>
/// Task requipes travel to any enemy drillship, find/destroy the head-module on it. 
/// </summary>
public class TaskRecordAndDestroyDrill : Task
{
	[NotNull]
	[SerializeField]
	private TaskDescription m_noTarget;

	[SerializeField]
	private TaskDescription m_approachOverrideText;

	[SerializeField]
	private TaskDescription m_takePicture;

	[NotNull]
	[SerializeField]
	private TaskDescription m_destroyDrill;

	[NotNull]
	[SerializeField]
	private TaskTravel m_taskTravel;

	[NotNull]
	[SerializeField]
	private TaskApproach m_taskApproach;


	[NotNull]
	[SerializeField]
	private ItemDefinition m_spawnerItem;

	[NotNull]
	[SerializeField]
	private TaskDestroy m_taskDestroySpawner;

	[SerializeField]
	[Tooltip("If the found enemy drillship is farther than this, the quest will tell you to travel to the closest landing site.")]
	private float m_minimumTravelDistance = 50f;

	[SerializeField]
	[Tooltip("You have to come closer than this distance to the enemy drillship to get messages to destroy stuff.")]
	private float m_approachDistance = 20f;

	[SerializeField]
	[Tooltip("The quest will prioritize drillships closer than this to any player")]
	private float m_playerDiscoveryDistance = 50f;

	[SerializeField]
	[Tooltip("When null, activating camera and taking picture is skipped")]
	private TaskActivateApp m_taskActivateCamera;

	/// <summary>
	/// Static and shared by all instances; it is filled and used only inside the Temporary scope of
	/// one update.
	/// </summary>
	private static HashSet<LandingSite> m_tmpLandingSites = new HashSet<LandingSite>();

	protected override bool OnUpdateProgress()
	{
		Vector2 travelPosition = DorvoriaQuestContext.PlayerBinding.Drillship.Train.TravelPosition;
		// Travel positions are 2D, so y becomes the z axis and distances are measured on the
		// ground plane from the player's drillship.
		var result = new ClosestHelper<Transform>(new Vector3(travelPosition.x, 0, travelPosition.y));
		Train train = null;
		DrillHealth drill = null;
		LandingSite site = null;

		GameObject localDrillship = DorvoriaQuestContext.PlayerBinding.Drillship.gameObject;
		// Squared so it can be compared with sqrMagnitude without a square root; the default 50
		// gives 2500.
		float closeEnoughDistance = m_playerDiscoveryDistance * m_playerDiscoveryDistance;
		// any of the enemy drillships between minimum and close enough should have priority over the farther ones
		// once found, the target drill should be either the closest or the one, near the player
		bool isPlayerClose = false;
		// A train counts as an enemy base when it shares any of these flags with this mask.
		const TrainState EnemyBaseStates = TrainState.Deploy | TrainState.Pack | TrainState.Surface;
		using (m_tmpLandingSites.Temporary())
		{
			Quest.GetReachableLandingSites(m_tmpLandingSites);

			foreach (LandingSite reachableSite in m_tmpLandingSites)
			{
				bool isNearToPlayer = false;
				Train reachableTrain = reachableSite.Train;
				DrillHealth reachableDrill = null;

				// Skips empty sites, the player's own drillship, trains outside the base states
				// and trains without a drill.
				if (reachableTrain == null
					|| reachableTrain.gameObject == localDrillship
					|| (reachableTrain.State & EnemyBaseStates) == 0
					|| !reachableTrain.TryGetDrill(out reachableDrill))
				{
					continue;
				}

				foreach(Player player in global::Player.Players)
				{
					Vector3 offset = player.transform.position - reachableDrill.transform.position;
					if(offset.sqrMagnitude < closeEnoughDistance)
					{
						isNearToPlayer = true;
						break;
					}
				}
				
				// Once a drill near a player has been found, far drills are ignored for the rest
				// of the scan.
				if(isPlayerClose && !isNearToPlayer)
				{
					continue;
				}
				// The first near drill resets the closest search, so far candidates found earlier
				// lose. For example, far site A (30 away) is kept, near site B (80 away) then
				// replaces it, and a later far site C (10 away) is skipped.
				if(isNearToPlayer && !isPlayerClose)
				{
					result.Result = null;
					result.ResultMetric = float.MaxValue;
					isPlayerClose = true;
				}
				// When Include reports a new best, the drill, train and site are recorded together
				// so they always describe the same candidate.
				if (result.Include(reachableSite.transform))
				{
					drill = reachableDrill;
					train = reachableSite.Train;
					site = reachableSite;
				}
			}
		}

		if (train == null)
		{
			Actions.Add(m_noTarget, Progress.False);
			return false;
		}

		// A target on another island level needs travel before anything else, so the update stops
		// there. A far target on the same level shows the travel hint but still goes on to the
		// approach step.
		bool isNewLevel = site.IslandLevel != Island.Current.Levels.GetIslandLevel(DorvoriaQuestContext.PlayerBinding.ZoneDetector.PrimaryZone);
		bool isFarAway = Vector3.SqrMagnitude(drill.transform.position - Quest.Player.transform.position) > m_minimumTravelDistance * m_minimumTravelDistance;
		if (isNewLevel || isFarAway)
		{
			m_taskTravel.UpdateProgress(LandingSite.FindFree(localDrillship, site.TravelPosition, site.IslandLevel, 500));
			if (isNewLevel)
			{
				return false;
			}
		}

		// The drillship logo is optional and passed to the approach hint only when the train has
		// one.
		ResourceDefinition drillLogo = train.TryGetComponent(out DrillshipLogo logo) ? logo.LogoResource : null;
		if (!m_taskApproach.UpdateProgress(drill.netIdentity, m_approachDistance, m_approachOverrideText, drillLogo))
		{
			return false;
		}

		bool moduleHasFound = false;
		// Every module built from the spawner item gets a destroy hint, and the drill step waits
		// until none are left.
		foreach (GridModule module in train.Wagons.GetModules())
		{
			Health health = null;
			if (module.Item == m_spawnerItem && module.TryGetComponent(out health))
			{
				m_taskDestroySpawner.UpdateProgress(health);
				moduleHasFound = true;
			}
		}
		if (moduleHasFound)
		{
			return false;
		}		

		// The camera step runs only if a camera task is set, the drill has a help command that
		// parses, the player has a help component and the page is not yet visited.
		if(m_taskActivateCamera != null 
			&& TryGetHelpCommand(drill, out var helpCommand)
			&& Help.TryParseCommand(helpCommand, out var bookTag, out var pageId) 
			&& Quest.Player.TryGetComponentSafe(out PlayerHelp playerHelp) 
			&& !playerHelp.IsVisited(pageId))
		{
			// The picture hint appears only once the camera app task reports done; until then its
			// own hints show.
			if(m_taskActivateCamera.UpdateProgress())
			{
				Actions.Add(m_takePicture, Progress.False, targetObject: drill.netIdentity);
			}
			return false;
		}

		// Progress rises as the drill level falls: level 0.25 gives 0.75.
		if(drill.Level > 0)
		{
			Actions.Add(m_destroyDrill, Progress.Continuous(1f - drill.Level), targetObject: drill.netIdentity);
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Reads the help command from the first help provider under the drill; with no provider, or an
	/// empty command, it returns false.
	/// </summary>
	private bool TryGetHelpCommand(DrillHealth health, out string helpPageId)
	{
		IHelpProvider provider = health.GetComponentInChildren<IHelpProvider>();
		helpPageId = provider?.HelpCommand;
		return !string.IsNullOrEmpty(helpPageId);
	}
}

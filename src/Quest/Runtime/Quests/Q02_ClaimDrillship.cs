/*
 * Drives claiming a drillship with a core item. While active, it checks in order. An owned
 * drillship completes the quest. Without the core in the group inventory, it points to the core in
 * facility cargo or asks to find one. Then it waits for the player on the surface, picks the
 * nearest unclaimed drillship, waits for its train to reach the landing site, and asks to claim
 * the first wagon. While inactive, it turns active once the core is held and otherwise keeps its
 * current state.
 */
using System;
using Rock.World;

using UnityEngine;
using UnityEngine.Networking;

public class Q02_ClaimDrillship : Quest
{
	[SerializeField] [NotNull] LandingSite m_landingSite;
	[SerializeField] [NotNull] ItemDefinition m_coreItem;
	[SerializeField] [NotNull] TaskTakeItems m_taskTakeItems;
	[SerializeField] [NotNull] TaskDescription m_findCoreAction;
	[SerializeField] [NotNull] TaskDescription m_waitForSurfaceAction;
	[SerializeField] [NotNull] TaskDescription m_claimDrillshipAction;
	[SerializeField] [NotNull] TaskDescription m_claimDrillshipOthers;

	public override QuestState UpdateProgress(bool isActive)
	{
		if(isActive)
		{
			return UpdateProgress();
		}
		else if(DorvoriaQuestContext.PlayerBinding.Drillship != null)
		{
			return QuestState.Completed;
		}
		else if(DorvoriaQuestContext.PlayerBinding.GroupInventory.Contains(m_coreItem))
		{
			return QuestState.Active;
		}
		return QuestBehaviour.Quest.State;
	}

	QuestState UpdateProgress()
	{
		if(DorvoriaQuestContext.PlayerBinding.Drillship != null)
		{
			return QuestState.Completed;
		}
		if(!DorvoriaQuestContext.PlayerBinding.GroupInventory.Contains(m_coreItem))
		{
			if(DorvoriaQuestContext.PlayerBinding.FacilityCargo.Contains(m_coreItem))
			{
				m_taskTakeItems.UpdateProgress(new InventoryItem(m_coreItem, 1), null);
				return QuestState.Active;
			}
			Actions.Add(m_findCoreAction, Progress.False);
			return QuestState.Active;
		}
		if(!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.PlayerOnSurface))
		{
			return QuestState.Active;
		}
		var drillship = FindClaimDrillship();
		if(drillship == null)
		{
			// No unclaimed drillship exists, so a zero-progress wait marker is pinned to the
			// landing site.
			Actions.Add(m_waitForSurfaceAction, Progress.Continuous(0), m_waitForSurfaceAction.GetMarkerStatic(
				m_landingSite.gameObject));
			return QuestState.Active;
		}
		var trainProgress = TrainProgressHelper.CalculateProgress(drillship.Train, m_landingSite, false);
		// Any fraction below 1 keeps the wait action, now targeting the train and showing that
		// fraction as progress.
		if(trainProgress < 1)
		{
			Actions.Add(m_waitForSurfaceAction, Progress.Continuous(trainProgress), drillship.Train.netIdentity);
			return QuestState.Active;
		}
		// Claim Drillship
		if(QuestBindingExtensions.IsForOthers(DorvoriaQuestContext.PlayerBinding, new InventoryItem(m_coreItem, 1), out var players))
		{
			Actions.Add(m_claimDrillshipOthers, Progress.False, GetFirstSegment(drillship), players);
		}
		else
		{
			Actions.Add(m_claimDrillshipAction, Progress.False, GetFirstSegment(drillship));
		}
		return QuestState.Active;
	}

	NetworkIdentity GetFirstSegment(TrainWagons drillship)
	{
		return drillship.Wagons.FirstOrDefault().Identity;
	}

	TrainWagons FindClaimDrillship()
	{
		TrainWagons resultDrillship = null;
		float resultDistance = float.MaxValue;
		foreach(var drillship in TrainWagons.Instances)
		{
			if(!drillship.Crew.IsClaimed)
			{
				// Squared distance orders drillships the same as true distance without a square
				// root.
				var distance = (drillship.transform.position - QuestBehaviour.Player.transform.position).sqrMagnitude;
				if(distance < resultDistance)
				{
					resultDistance = distance;
					resultDrillship = drillship;
				}
			}
		}
		return resultDrillship;
	}
}

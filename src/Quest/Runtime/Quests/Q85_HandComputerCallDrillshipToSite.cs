/*
 * Guides calling the drillship to a landing site with the hand computer app. It completes when the
 * app has been used and the train's target is the last landing site found.
 */
using Rock.World;
using UnityEngine;

public class Q85_HandComputerCallDrillshipToSite : Task, IQuestPrecondition
{
	[SerializeField] [NotNull] TaskGoToLandingSite m_goToLandingSite;
	[SerializeField] [NotNull] TaskActivateApp m_activateCallDrillshipApp;
	[SerializeField] [NotNull] TaskDescription m_callTrain;

	bool IQuestPrecondition.Precondition()
	{
		return DorvoriaQuestContext.PlayerBinding.Drillship != null && DorvoriaQuestContext.PlayerBinding.Train != null;
	}

	protected override bool OnUpdateProgress()
	{
		if(!m_goToLandingSite.UpdateProgress())
		{
			QuestBehaviour.Quest.Stage = 0; // Restart, as we might have moved near enough to new landing site
			return false;
		}

		bool appRequired = true;
		if(!m_activateCallDrillshipApp.UpdateProgress())
		{
			// Stage 1 records a past activation, so completion needs the app to have been used
			// since the last reset to stage 0.
			if(QuestBehaviour.Quest.Stage == 0)
			{
				appRequired = false;
			}
		}
		else
		{
			QuestBehaviour.Quest.Stage = 1;
		}

		bool targetReached = DorvoriaQuestContext.PlayerBinding.Train.Target.Owner == m_goToLandingSite.LastLandingSite.gameObject;
		Actions.Add(m_callTrain, targetReached ? Progress.True : Progress.False);

		return appRequired && targetReached;
	}
}

/*
 * Walks the player through sending the drillship underground and back up with the hand computer
 * lever app. The stored Stage selects the step. Each step method sets the next stage and returns
 * true, so several steps can pass in one update, while a false return stops there with its action
 * shown. Losing the lever distance resets to stage 0, so the sequence restarts from surfacing and
 * leaving.
 */
using Rock.World;

using UnityEngine;

public class Q82_HandComputerDrillshipLever : Task, IQuestPrecondition
{
	const int STAGE_DRILLSHIP_LEVER = 1;
	const int STAGE_DRILLSHIP_SEND_DOWN = 2;
	const int STAGE_DRILLSHIP_GO_DOWN = 3;
	const int STAGE_DRILLSHIP_SEND_UP = 4;
	const int STAGE_DRILLSHIP_WAIT_SURFACING = 5;
	const float DRILLSHIP_LEAVE_DISTANCE_SURFACE = 10f;
	const float LEVER_APP_MIN_DISTANCE = 2f;

	[SerializeField] [NotNull] TaskGoSurface m_goSurface;
	[SerializeField] [NotNull] TaskLeaveDrillship m_leaveDrillship;
	[SerializeField] [NotNull] TaskActivateApp m_activateAppGoDown;
	[SerializeField] [NotNull] TaskDescription m_waitForApp;
	[SerializeField] [NotNull] TaskDescription m_trainIsGoingUnderground;
	[SerializeField] [NotNull] TaskDescription m_trainIsGoingSurface;

	bool IQuestPrecondition.Precondition()
	{
		// Runs only when the player has both a drillship and a train.
		return DorvoriaQuestContext.PlayerBinding.Drillship != null && DorvoriaQuestContext.PlayerBinding.Train != null;
	}

	protected override bool OnUpdateProgress()
	{
		if(QuestBehaviour.Quest.Stage == 0 && !StageSurfaceAndExit(STAGE_DRILLSHIP_LEVER))
		{
			return false;
		}
		if(QuestBehaviour.Quest.Stage == STAGE_DRILLSHIP_LEVER && !StageActivateLeverApp(STAGE_DRILLSHIP_SEND_DOWN))
		{
			return false;
		}
		if(QuestBehaviour.Quest.Stage == STAGE_DRILLSHIP_SEND_DOWN && !StageSendDrillshipDown(STAGE_DRILLSHIP_GO_DOWN))
		{
			return false;
		}
		if(QuestBehaviour.Quest.Stage == STAGE_DRILLSHIP_GO_DOWN && !StageDrillshipGoingDown(STAGE_DRILLSHIP_SEND_UP))
		{
			return false;
		}
		if(QuestBehaviour.Quest.Stage == STAGE_DRILLSHIP_SEND_UP && !StageSendDrillshipUp(STAGE_DRILLSHIP_WAIT_SURFACING))
		{
			return false;
		}
		// Reached for stage 5, or after every earlier step has passed in this update.
		if(!StageWaitForSurfacing())
		{
			return false;
		}
		return true;
	}

	bool StageSurfaceAndExit(int nextStage)
	{
		// Go to surface
		if(!m_goSurface.UpdateProgress())
		{
			return false;
		}
		// Leave drillship
		if(!m_leaveDrillship.UpdateProgress(new TaskLeaveDrillship.Arguments()
			{
				AlwaysAddAction = true,
				Distance = DRILLSHIP_LEAVE_DISTANCE_SURFACE
			}))
		{
			return false;
		}
		QuestBehaviour.Quest.Stage = nextStage;
		return true;
	}

	bool StageActivateLeverApp(int nextStage)
	{
		if(!m_leaveDrillship.UpdateProgress(new TaskLeaveDrillship.Arguments()
			{
				AlwaysAddAction = true,
				Distance = LEVER_APP_MIN_DISTANCE
			}))
		{
			// Drillship doesn't seem to be in a location for using remote controlled lever, go back to restart
			QuestBehaviour.Quest.Stage = 0;
			return false;
		}
		// The wait action is added whether or not the app activation finishes.
		if(!m_activateAppGoDown.UpdateProgress())
		{
			Actions.Add(m_waitForApp, Progress.False);
			return false;
		}
		Actions.Add(m_waitForApp, Progress.False);
		QuestBehaviour.Quest.Stage = nextStage;
		return true;
	}

	bool StageSendDrillshipDown(int nextStage)
	{
		if(!m_leaveDrillship.UpdateProgress(new TaskLeaveDrillship.Arguments()
			{
				AlwaysAddAction = true,
				Distance = LEVER_APP_MIN_DISTANCE
			}))
		{
			// Drillship doesn't seem to be in a location for using remote controlled lever, go back to restart
			QuestBehaviour.Quest.Stage = 0;
			return false;
		}
		m_activateAppGoDown.UpdateProgress();
		// While the train stays in Deploy state, this step keeps waiting.
		if(DorvoriaQuestContext.PlayerBinding.Train.State == TrainState.Deploy)
		{
			Actions.Add(m_waitForApp, Progress.False);
			return false;
		}
		QuestBehaviour.Quest.Stage = nextStage;
		return true;
	}

	bool StageDrillshipGoingDown(int nextStage)
	{
		if(DorvoriaQuestContext.PlayerBinding.Train.State != TrainState.Travel)
		{
			// Clamping to 0.999 keeps the bar short of full, and the step passes from 0.9; in
			// Travel state it passes at once.
			var undergroundProgress = Progress.Continuous(Mathf.Clamp(TrainProgressHelper.GetUndergroundProgress(
				DorvoriaQuestContext.PlayerBinding.Train), 0, 0.999f));
			Actions.Add(m_trainIsGoingUnderground, undergroundProgress);
			if(undergroundProgress.NormalizedProgress < 0.9f)
			{
				return false;
			}
		}
		QuestBehaviour.Quest.Stage = nextStage;
		return true;
	}

	bool StageSendDrillshipUp(int nextStage)
	{
		m_activateAppGoDown.UpdateProgress();
		// Waits while the train is travelling or underground, i.e. until the send-up changes its
		// state.
		if(DorvoriaQuestContext.PlayerBinding.Train.State == TrainState.Travel || DorvoriaQuestContext.PlayerBinding.Train.
			State == TrainState.Underground)
		{
			Actions.Add(m_waitForApp, Progress.False);
			return false;
		}
		QuestBehaviour.Quest.Stage = nextStage;
		return true;
	}

	bool StageWaitForSurfacing()
	{
		// Finishes when the train is deployed or its surface progress reaches 0.9; progress is
		// shown only in Surface state, and other states show 0.
		if(DorvoriaQuestContext.PlayerBinding.Train.State != TrainState.Deploy)
		{
			var goingSurface = GetGoingSurfaceProgress(DorvoriaQuestContext.PlayerBinding.Train);
			Actions.Add(m_trainIsGoingSurface, goingSurface);
			if(goingSurface.NormalizedProgress < 0.9f)
			{
				return false;
			}
		}
		return true;
	}

	Progress GetGoingSurfaceProgress(Train train)
	{
		if(train.State == TrainState.Surface)
		{
			return Progress.Continuous(Mathf.Clamp(TrainProgressHelper.GetSurfaceProgress(train), 0, 0.999f));
		}
		return Progress.Continuous(0);
	}
}

/*
 * Completes the event once any quest is active, the essentials-missing precondition is active or
 * LavaSource.CheckWinCondition passes; otherwise it prompts looking around only while no quest is
 * available.
 */
using System;
using UnityEngine;

public class E10_LookForQuest : EventQuest
{
	[SerializeField] [NotNull] TaskDescription m_lookAroundTask;

	public override QuestState UpdateProgress(bool isActive)
	{
		if(QuestBehaviour.Quest.Manager.HasActiveQuest || QuestBehaviour.Quest.Manager.IsActive(
			DorvoriaQuestContext.SceneBinding.Preconditions.EssentialsMissing) || LavaSource.CheckWinCondition())
		{
			return QuestState.Completed;
		}
		else if(!QuestBehaviour.Quest.Manager.HasAvailableQuest)
		{
			Actions.Add(m_lookAroundTask, Progress.False);
			return QuestState.Active;
		}
		return QuestState.Default;
	}
}

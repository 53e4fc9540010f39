/// <summary>
/// Picks the one non-event quest to show. SetSingleQuestVisible marks only the given quest visible
/// and leaves event quests untouched. TryGetVisibleQuest scans the active non-event quests of every
/// state, preferring visible ones, and also returns the state that owns the chosen quest.
/// </summary>
public static class PlayerQuestManagerExtensions
{
	public static void SetSingleQuestVisible(this PlayerQuestManager manager, QuestRuntime visibleQuest)
	{
		foreach (var state in manager.States)
		{
			foreach (var quest in state.Manager.Quests)
			{
				if (!quest.Quest.IsEvent)
					quest.IsVisible = quest == visibleQuest;
			}
		}
	}

	public static bool TryGetVisibleQuest(this PlayerQuestManager manager, out QuestRuntime visibleQuest, out QuestManagerState visibleQuestManager)
	{
		visibleQuest = null;
		visibleQuestManager = null;
		foreach (var state in manager.States)
		{
			foreach (var quest in state.Manager.ActiveQuests)
			{
				if (quest.Quest.IsEvent)
					continue;

				if (visibleQuest == null || HasHigherVisibility(quest, visibleQuest))
				{
					visibleQuest = quest;
					visibleQuestManager = state;
				}
			}
		}

		return visibleQuest != null;
	}

	private static bool HasHigherVisibility(QuestRuntime left, QuestRuntime right)
	{
		if (left.IsVisible != right.IsVisible)
			return left.IsVisible;

		// Between quests of equal visibility the earlier StartTime wins; on equal times the quest
		// found first is kept.
		return left.StartTime.Value < right.StartTime.Value;
	}
}

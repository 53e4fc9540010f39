/*
 * A first completion means the quest is completed now and before was neither Completed nor flagged
 * Finished.
 */
using UnityEngine;

public static class QuestChangedEventExtensions {
	public static bool IsFirstCompletion(this in QuestChangedEvent args) =>
		args.Instance.IsCompleted && args.PreviousState != QuestState.Completed && (args.PreviousFlags & QuestStateFlags.Finished) == 0;
}

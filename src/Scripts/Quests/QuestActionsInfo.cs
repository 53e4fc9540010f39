/// <summary>
/// Pairs a QuestActions list with the QuestBehaviour adding to it, recorded as debug source.
/// </summary>
public readonly struct QuestActionsInfo {
	public readonly QuestActions Actions;
	public readonly QuestBehaviour Source;

	public QuestActionsInfo(QuestActions actions, QuestBehaviour source) {
		Actions = actions;
		Source = source;
	}
}

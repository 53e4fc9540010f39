/// <summary>
/// Bundles the player, runtime and actions list that QuestActions exposes as its current context.
/// </summary>
public readonly struct QuestContext {
	public readonly PlayerQuestManager Player;
	public readonly QuestRuntime Runtime;
	public readonly QuestActions Actions;

	public QuestContext(PlayerQuestManager player, QuestRuntime runtime, QuestActions actions) {
		Player = player;
		Runtime = runtime;
		Actions = actions;
	}
}

/// <summary>Raised on the quest's game object and by <see cref="QuestRuntime.QuestChanged"/> when its state or flags change.</summary>
public struct QuestChangedEvent
{
	public QuestRuntime Instance;
	public QuestState PreviousState;
	public QuestStateFlags PreviousFlags;
}

// Conditions a quest's main task can implement; PlayerQuestConditions asks them for the quest.

/// <summary>While false, the quest can't start and an active quest is aborted.</summary>
public interface IQuestPrecondition
{
	bool Precondition();
}

/// <summary>When true, the quest becomes available to start.</summary>
public interface IQuestStartCondition
{
	bool StartCondition();
}

/// <summary>When true, the quest is skipped: completed without being played.</summary>
public interface IQuestSkipCondition
{
	bool SkipCondition();
}

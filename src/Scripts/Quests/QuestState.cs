using System;

/// <summary>State of a quest instance (<see cref="QuestRuntime"/>), sent in 3 bits.</summary>
public enum QuestState
{
	NotStarted,
	Active,
	Completed,
	Failed,
	Aborted,

	/// <summary>Never started (or, for an event quest, not running now).</summary>
	Inactive = NotStarted,
	Default = NotStarted,
}

/// <summary>Flags of a quest instance, sent in 4 bits (Hidden stays local).</summary>
[Flags]
public enum QuestStateFlags
{
	Hidden = 1,
	Available = 2,
	Finished = 4,
	Skipped = 8,
}

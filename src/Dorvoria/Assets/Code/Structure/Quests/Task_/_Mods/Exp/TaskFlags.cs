using System;

/// <summary>What a task asks of its items: the UI highlights them (QuestHudHelper.IsHighligted).</summary>
[Flags]
public enum TaskFlags
{
	/// <summary>Items the local player needs in his own inventory.</summary>
	RequiredLocal = 1,
	/// <summary>Items needed in other inventories (drillship cargo, other players).</summary>
	RequiredRemote = 2,
	/// <summary>Items to produce.</summary>
	Produce = 4,
}

/// <summary>Task argument whose icon replaces the task's default icon (QuestExtensions.GetIcon); None keeps it.</summary>
public enum TaskIconSource
{
	None = -1,
	Arg0 = 0,
	Arg1 = 1,
	Arg2 = 2,
	Arg3 = 3,
}

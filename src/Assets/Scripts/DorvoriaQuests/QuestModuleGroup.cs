using System;
using UnityEngine;

/// <summary>Modules of which the drillship needs at least one; MissingDescription is the task shown while none is there.</summary>
[Serializable]
public struct QuestModuleGroup
{
	/// <summary>
	/// Any one of these modules is enough; the group never needs all of them.
	/// </summary>
	[NotNull, Tooltip("Any of these modules fulfills the group")]
	public ItemDefinition[] Modules;

	[NotNull, Tooltip("Task shown when none of the modules is available")]
	public TaskDescription MissingDescription;
}

using UnityEngine;

/// <summary>
/// Unlocks the quest when any of listed items is known by the player.
/// </summary>
public class QuestUnlockKnownItem : QuestUnlockCondition
{
	public override bool IsFulfilled()
	{
		var memory = TrackingBehaviour<ItemMemory>.Instance;

		foreach (var item in m_requiredItems)
		{
			if (memory.KnownItems.Contains(item))
				return true;
		}

		return false;
	}

	[NotNull, SerializeField, Tooltip("At least one item must be known to unlock the quest.\nUse multiple components to require multiple items.")]
	ItemDefinition[] m_requiredItems = EmptyArray<ItemDefinition>.Value;
}

using UnityEngine;

/// <summary>
/// Base class for a component with logic that decides whether a quest is unlocked.
/// </summary>
public abstract class QuestUnlockCondition : MonoBehaviour
{
	public abstract bool IsFulfilled();
}

using Rock.Collections;
using Rock.Modding;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public abstract class QuestBehaviour : MonoBehaviour {
	protected static QuestRuntime Quest => QuestActions.Context.Runtime;
	protected static GameObject Player => QuestActions.Context.Player.gameObject;
	protected QuestActionsInfo Actions => new QuestActionsInfo(QuestActions.Context.Actions, this);

	/// <summary>
	/// Used by in-game debug tooling to automatically complete a quest task
	/// </summary>
	public virtual void DebugAutoComplete() => throw new System.NotImplementedException("Task Auto-completion not implemented for " + GetType().Name);
}

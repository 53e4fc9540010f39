/*
 * Base for player context components paired with PlayerQuestManager. BeginContext and EndContext
 * receive its QuestManagerState, and validation requires this component to be listed in the
 * manager's ContextData.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerQuestManager))]
public abstract class QuestPlayerContextData : MonoBehaviour
{
	public abstract void BeginContext(QuestManagerState state);
	public abstract void EndContext(QuestManagerState state);

	[Validate("QuestPlayerContextData must be added into PlayerQuestManager.ContextData")]
	protected bool ValidateAmongContexts => !TryGetComponent<PlayerQuestManager>(out var manager) || manager.ContextData.Contains(this);
}

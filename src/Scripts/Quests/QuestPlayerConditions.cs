/*
 * Supplies the precondition, start and skip checks that a PlayerQuest reads, taken in Awake from
 * whichever condition interfaces the quest's main task implements; subclasses can override the
 * checks.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerQuest))]
public class PlayerQuestConditions : MonoBehaviour
{
	protected PlayerQuest m_quest;
	protected IQuestPrecondition m_precondition;
	protected IQuestStartCondition m_startCondition;
	protected IQuestSkipCondition m_skipCondition;

	protected static QuestRuntime Quest => QuestActions.Context.Runtime;
	protected static QuestPlayerBinding PlayerBinding => QuestPlayerBinding.Current;

	// Methods
	protected virtual void Awake()
	{
		m_quest = GetComponent<PlayerQuest>();

		// Objectives can implement conditions
		// Override these methods if custom logic is wanted instead
		m_precondition = m_quest.MainTask as IQuestPrecondition;
		m_startCondition = m_quest.MainTask as IQuestStartCondition;
		m_skipCondition = m_quest.MainTask as IQuestSkipCondition;
	}

	/// <summary>
	/// Without an implementing task, the precondition and start checks pass and the skip check
	/// fails, so such a quest is never skipped and can start on its first inactive update.
	/// </summary>
	public virtual bool Precondition() => m_precondition == null || m_precondition.Precondition();
	public virtual bool StartCondition() => m_startCondition == null || m_startCondition.StartCondition();
	public virtual bool SkipCondition() => m_skipCondition != null && m_skipCondition.SkipCondition();
}

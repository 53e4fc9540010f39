using UnityEngine;
using UnityEngine.Serialization;

public class PlayerQuest : Quest
{
	[SerializeField] private bool m_repeatable = true;
	[SerializeField] [Tooltip("Whether the quest stage should be reset to 0 every time the quest is started")] private bool m_resetQuestStageOnStart;
	[SerializeField] [NotNull] [FormerlySerializedAs("m_objective")] private Task m_mainTask;
	[SerializeField] [Tooltip("Defines when quest can be started, aborted or skipped")] [NotNull] private PlayerQuestConditions m_conditions;
	[SerializeField] [Tooltip("Quest requirements, tasks can validate against this when needed")] [NotNull] private QuestRequirement[] m_requirements = EmptyArray<QuestRequirement>.Value;

	// Properties .................................................................................

	public bool IsRepeatable => m_repeatable;
	public Task MainTask => m_mainTask;
	public PlayerQuestConditions Conditions => m_conditions;

	// Methods ....................................................................................

	protected bool Precondition() => m_conditions.Precondition();
	protected bool StartCondition() => m_conditions.StartCondition();
	protected bool SkipCondition() => m_conditions.SkipCondition();

	public override QuestState UpdateProgress(bool isActive)
	{
		// Set the requirements on a stack local context, that will pop back to the previous context once done
		using (QuestRequirements.PushRequirements(m_requirements))
		{
			// Update if quest is active, complete or fail
			if (isActive)
			{
				if (!Precondition())
					return QuestState.Aborted;

				// Always update the main objective
				bool  completed = m_mainTask.UpdateProgress();
				if (QuestBehaviour.Quest.Stage < 0)
					return QuestState.Failed;
				if (completed)
					return QuestState.Completed;

				// Still in progress
				return QuestState.Active;
			}
			// Update to check if can start, or if skip condition is true
			else
			{
				if (!Precondition() || (!m_repeatable && QuestBehaviour.Quest.WasFinished))
					return QuestBehaviour.Quest.State;

				// If the skip condition is true, skip this quest by completing it
				if (SkipCondition())
					return QuestState.Completed;
				// If the start condition is true, start the quest
				if (StartCondition())
				{
					if (m_resetQuestStageOnStart)
						QuestBehaviour.Quest.Stage = 0;
					return QuestState.Active;
				}

				// Keep current state
				return QuestBehaviour.Quest.State;
			}
		}
	}

	public override void DebugAutoComplete() => m_mainTask.DebugAutoComplete();
}

/*
 * A quest task built from ordered subtasks, each marked essential or not. OnUpdateProgress updates
 * subtasks in order. An incomplete essential subtask stops progress. An incomplete optional
 * subtask ends sequential updating unless parallel mode is on, after which later essential
 * subtasks pass only through their skip condition. The container counts as skipped when every
 * essential subtask is skipped.
 */
using UnityEngine;

/// <summary>
/// Start of quest structure is complete when all essential tasks are complete.
/// Quest is skipped when all essential tasks are skipped.
/// </summary>
public class TaskContainer : Task, IQuestSkipCondition
{
#pragma warning disable 0649, 0414

	[HelpBox(MessageType = HelpBoxMessageType.Info)]
	string HelpBox =>
@"Active quest is complete when all essential tasks are completed or have skip condition fulfilled.

Non-active quest is skipped when all essential subtasks have skip condition fulfilled";

	[Validate("At least one subtask must be essential")]
	bool HaveAtLeastOneEssentialTask => System.Linq.Enumerable.Any(m_subtasks, s => s.Essential);

	[Validate("Last subtask must be essential")]
	bool LastTaskIsEssential => m_subtasks.Length == 0 || m_subtasks[m_subtasks.Length - 1].Essential;

	[SerializeField, ReorderableList(AllowSelection = true, Draggable = true, SingleLine = true, Widths = new[] { 0.75f, 0.25f })]
	Element[] m_subtasks = EmptyArray<Element>.Value;

	[SerializeField, Tooltip("Processes whole sequence of tasks, failed task no longer stops processing of further tasks.")]
	bool m_parallelSubtasks = false;

#pragma warning restore 0649, 0414

	public ArrayReader<Element> Subtasks => m_subtasks;

	bool IQuestSkipCondition.SkipCondition()
	{
		foreach (var element in m_subtasks)
		{
			// Non-essential subtasks are ignored, so a list with no essential subtasks returns
			// true.
			if (element.Essential && !element.Subtask.SkipCondition())
				return false;
		}

		return true;
	}

	protected override bool OnUpdateProgress()
	{
		bool complete = true;

		foreach (var element in m_subtasks)
		{
			if (complete)
			{
				if (!element.Subtask.UpdateProgress())
				{
					if (element.Essential)
						return false;
					// E.g. with [A optional, B essential] and A incomplete: in sequential mode,
					// complete becomes false and B passes only if its SkipCondition is true; in
					// parallel mode, B is still updated.
					complete = m_parallelSubtasks;
				}
			}
			else
			{
				if (element.Essential && !element.Subtask.SkipCondition())
					return false;
			}
		}

		return true;
	}

	public override void DebugAutoComplete()
	{
		foreach (var element in m_subtasks)
		{
			element.Subtask.DebugAutoComplete();
		}
	}

	[System.Serializable]
	public struct Element
	{
		[NotNull]
		public Task Subtask;
		public bool Essential;
	}
}

/*
 * Holds an ordered list of quests. Find checks every tracked QuestLine and returns the first one
 * holding the quest with its index, or null and -1.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class QuestLine : TrackingBehaviour<QuestLine>
{
	public ListReader<Quest> Quests => m_quests;

	[SerializeField, NotNull]
	private List<Quest> m_quests = new List<Quest>();

	public static QuestLine Find(Quest quest, out int questIndex)
	{
		foreach (var questLine in Instances)
		{
			questIndex = questLine.m_quests.IndexOf(quest);
			if (questIndex >= 0)
			{
				return questLine;
			}
		}

		questIndex = -1;
		return null;
	}

	public void Insert(int index, Quest quest)
	{
		m_quests.Insert(index, quest);
	}
}

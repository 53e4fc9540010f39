/*
 * Keeps each quest's QuestActions, created on first use and indexed by QuestIndex, plus the
 * version last sent for each. Serialize sends only changed actions of active quests as index and
 * payload pairs ended by a null index, and Deserialize reads them back. OnQuestsAdded must follow
 * growth of the quest list so both arrays cover the new indices. ResetClientData zeroes the
 * versions so that changed actions are sent again.
 */
using System;
using UnityEngine.Networking;

public class QuestManagerState
{
	private QuestManager m_questManager;
	private PlayerQuestManager m_player;
	private QuestActions[] m_actions;
	private int[] m_versions;

	public QuestManagerState(QuestManager questManager, PlayerQuestManager player)
	{
		m_questManager = questManager;
		m_player = player;
		m_actions = new QuestActions[m_questManager.Quests.Count];
		m_versions = new int[m_questManager.Quests.Count];
	}

	public PlayerQuestManager Player => m_player;
	public QuestManager Manager => m_questManager;
	public ArrayReader<QuestActions> Actions => m_actions;

	private QuestActions GetActions(int questIndex)
	{
		ref var instance = ref m_actions[questIndex];
		if (instance == null)
		{
			instance = new QuestActions();
		}
		return instance;
	}

	public QuestActions GetActions(QuestRuntime runtime)
	{
		return GetActions(runtime.QuestIndex);
	}

	internal void OnQuestsAdded()
	{
		Array.Resize(ref m_actions, m_questManager.Quests.Count);
		Array.Resize(ref m_versions, m_questManager.Quests.Count);
	}

	public void ResetClientData()
	{
		ArrayHelper.Clear(m_versions);
	}

	public bool Serialize(NetworkWriter writer)
	{
		bool hasDirty = false;
		foreach (var quest in m_questManager.ActiveQuests)
		{
			var actions = m_actions[quest.QuestIndex];
			var clientVersion = m_versions[quest.QuestIndex];
			if (actions != null && actions.Version != clientVersion)
			{
				writer.WriteNullablePackedUInt((uint)quest.QuestIndex);
				actions.Serialize(writer);
				hasDirty = true;
				m_versions[quest.QuestIndex] = actions.Version;
			}
		}
		// The terminator is written only after at least one entry. When nothing changed, nothing
		// at all is written and false is returned.
		if (hasDirty)
		{
			writer.WriteNullablePackedUInt(null);
		}
		return hasDirty;
	}

	public void Deserialize(NetworkReader reader)
	{
		uint? questIndexNullable;
		while ((questIndexNullable = reader.ReadNullablePackedUInt()).HasValue)
		{
			var questIndex = (int)questIndexNullable.Value;
			GetActions(questIndex).Deserialize(reader);
		}
	}
}

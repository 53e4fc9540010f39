/*
 * Shows a reward message and hands out reward items the first time the sibling quest is completed.
 * Completions that game quest conditions mark as skipped give nothing. The HUD message is added on
 * every instance that gets the event, but items go to the delivery component only while a server
 * is active.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Quest))]
public class QuestReward : EventHandlerBehaviour<QuestChangedEvent>
{
	[SerializeField]
	[Tooltip("Optional message played when quest is completed for the first time.")]
	private HudMessageAsset m_message;

	[SerializeField]
	[Tooltip("Reward when quest is completed for the first time.")]
	private InventoryItem[] m_reward;

	[NotNull]
	[SerializeField]
	[Tooltip("Way of delivering items to player")]
	private RewardDelivery m_delivery;

	protected override void OnEvent(QuestChangedEvent args)
	{
		// Repeat completions and completions skipped by conditions show no message and deliver
		// nothing.
		if (!args.IsFirstCompletion() || IsSkippedByCompleted(args.Instance))
		{
			return;
		}
		if (m_message != null)
		{
			HudMessageData message = (HudMessageData)m_message;
			HudMessages.Add(in message);
		}
		// Clients only see the message; the server alone delivers the items.
		if (NetworkServer.active)
		{
			m_delivery.Deliver(new InventoryReader(m_reward, m_reward.Length));
		}
	}

	private bool IsSkippedByCompleted(QuestRuntime quest)
	{
		// Quests that are not player quests with game conditions are never skipped.
		if (quest.Quest is PlayerQuest playerQuest && playerQuest.Conditions is GameQuestConditions gameQuestConditions)
		{
			return gameQuestConditions.IsSkippedByCompleted(quest.Manager);
		}
		return false;
	}
}

/*
 * Queues a HUD message when a QuestChangedEvent reports a matching transition: the quest becoming
 * available, becoming skipped, or entering m_playInState. Setting either play-on flag turns off
 * the state trigger. With m_playOnce, the first play silences later events until m_wasPlayed
 * resets on reload.
 */
using UnityEngine;

[RequireComponent(typeof(Quest))]
public class QuestHudMessage : EventHandlerBehaviour<QuestChangedEvent>
{
	[SerializeField, NotNull]
	private HudMessageAsset m_message;

	[SerializeField, Tooltip("Play message when quest state changes to this state")]
	private QuestState m_playInState = QuestState.Active;

	[SerializeField, Tooltip("Ignore PlayInState and play message when quest becomes available")]
	private bool m_playOnAvailable = false;

	[SerializeField, Tooltip("Ignore PlayInState and play message when quest is skipped")]
	private bool m_playOnSkip = false;

	[SerializeField, Tooltip("Plays event once (until game is reloaded)")]
	private bool m_playOnce = true;

	private bool m_wasPlayed;

	protected override void OnEvent(QuestChangedEvent args)
	{
		if (m_playOnce && m_wasPlayed)
		{
			return;
		}

		var available = EnumExtensions.HasFlags(args.PreviousFlags, QuestStateFlags.Available);
		if (m_playOnAvailable && args.Instance.IsAvailable && !available)
		{
			Play();
			return;
		}

		var skipped = EnumExtensions.HasFlags(args.PreviousFlags, QuestStateFlags.Skipped);
		if (m_playOnSkip && args.Instance.IsSkipped && !skipped)
		{
			Play();
			return;
		}

		// Comparing against PreviousState keeps repeated events in the same state from replaying.
		// A skipped quest entering that state plays nothing.
		if (!m_playOnAvailable && !m_playOnSkip && args.Instance.State == m_playInState && !args.Instance.IsSkipped && args.PreviousState != m_playInState)
		{
			Play();
		}
	}

	private void Play()
	{
		HudMessageData data = m_message;
		HudMessages.Add(in data);
		m_wasPlayed = true;
	}
}

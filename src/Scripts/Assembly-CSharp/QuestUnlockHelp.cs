/*
 * On the server only, handles quest change events by running the configured help command. When
 * m_unlockWhenAvailable is set, the condition is IsAvailable; otherwise the state must equal
 * m_unlockInState. Every matching event reruns the command.
 */
using UnityEngine;
using UnityEngine.Networking;

public class QuestUnlockHelp : EventHandlerBehaviour<QuestChangedEvent>
{
	[NotNull]
	[SerializeField]
	[Tooltip("Help command")]
	private string m_helpCommand;

	[SerializeField]
	[Tooltip("Unlock page when quest is in state")]
	private QuestState m_unlockInState = QuestState.Active;

	[SerializeField]
	[Tooltip("Ignore UnlockInState and unlock help page when quest becomes available")]
	private bool m_unlockWhenAvailable;

	protected override void OnEvent(QuestChangedEvent args)
	{
		if (NetworkServer.active)
		{
			bool unlock = (m_unlockWhenAvailable ? args.Instance.IsAvailable : (args.Instance.State == m_unlockInState));
			if (unlock)
			{
				Help.RunCommandServer(m_helpCommand);
			}
		}
	}
}

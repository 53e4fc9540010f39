/*
 * Shows the count of available non-event quests across all quest managers as text and as a light
 * material, refreshed on enable, after load and on every quest change. When a quest change raises
 * the count, it plays a sound and flashes the light, then after m_notificationLength seconds sets
 * the light to on or off by the count at that moment.
 */
using TMPro;

using UnityEngine;

public class QuestsInfo : MonoBehaviour, IPersistentBehaviourPostLoad
{
	[SerializeField]
	private float m_notificationLength = 10.0f;

	[SerializeField]
	[NotNull]
	private TMP_Text m_questCount;

	[SerializeField]
	[NotNull]
	private string m_textFormat;

	[SerializeField]
	[NotNull]
	private AudioSource m_notification;

	[SerializeField]
	[NotNull]
	private MeshRenderer m_light;

	[SerializeField]
	[NotNull]
	private Material m_offMaterial;

	[SerializeField]
	[NotNull]
	private Material m_onMaterial;

	[SerializeField]
	[NotNull]
	private Material m_flashMaterial;

	/// <summary>
	/// Starting at -1 makes the first update always differ and never notify, since a rise needs a
	/// previous count of zero or more.
	/// </summary>
	private int m_lastCount = -1;

	private long m_notifyVersion = -1;

	private void OnEnable()
	{
		QuestRuntime.QuestChanged += OnQuestChanged;
		UpdateQuests(playNotification: false);
	}

	private void OnDisable()
	{
		QuestRuntime.QuestChanged -= OnQuestChanged;
	}

	private void OnQuestChanged(QuestChangedEvent questChanged)
	{
		UpdateQuests(true);
	}

	private void UpdateQuests(bool playNotification)
	{
		int availableQuests = GetAvailableQuests();

		if (m_lastCount != availableQuests)
		{
			Material targetMaterial = availableQuests > 0 ? m_onMaterial : m_offMaterial;

			if (playNotification && m_lastCount >= 0 && availableQuests > m_lastCount)
			{
				if (!m_notification.isPlaying)
				{
					m_notification.Play();
				}

				targetMaterial = m_flashMaterial;
				// Example: going from 2 to 3 available quests shows the flash material now and, 10
				// seconds later by default, the on material, because the callback reads
				// m_lastCount, which is 3 by then.
				this.OnUpdate(m_notificationLength, s => s.m_light.material = s.m_lastCount > 0 ? m_onMaterial : m_offMaterial, s => ref s.m_notifyVersion);
			}

			m_questCount.SetTextFormat(m_textFormat, availableQuests);
			m_light.material = targetMaterial;

			m_lastCount = availableQuests;
		}
	}

	private static int GetAvailableQuests()
	{
		int questCounter = 0;
		foreach (QuestManager questManager in QuestManager.Instances)
		{
			foreach (QuestRuntime quest in questManager.Quests)
			{
				if (!quest.Quest.IsEvent && quest.IsAvailable)
				{
					questCounter++;
				}
			}
		}

		return questCounter;
	}

	void IPersistentBehaviourPostLoad.PostLoad()
	{
		UpdateQuests(false);
	}
}

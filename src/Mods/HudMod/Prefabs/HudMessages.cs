/*
 * Shows queued HUD messages one at a time. The queue is static, so Add works without an instance
 * and is shared by every HudMessages component. Update takes the next message only when the
 * countdown has run out and the audio source has stopped, so each message stays for its
 * MinDuration or its clip length, whichever is longer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HudMessages : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private GameObject m_container;

	[NotNull]
	[SerializeField]
	private AudioSource m_source;

	[NotNull]
	[SerializeField]
	private Image m_image;

	[NotNull]
	[SerializeField]
	private TextMeshProUGUI m_title;

	[NotNull]
	[SerializeField]
	private TextMeshProUGUI m_text;

	private static Queue<HudMessageData> m_messages = new Queue<HudMessageData>(8);

	private HudMessageData m_currentMessage;
	private float m_duration;

	public static void Add(in HudMessageData msg)
	{
		m_messages.Enqueue(msg);
	}

	public static void Add(Sprite sprite, string title, string text, AudioClip audio, float minDuration = 5f)
	{
		var msg = new HudMessageData
		{
			Sprite = sprite,
			Title = title,
			Text = text,
			Audio = audio,
			MinDuration = minDuration
		};
		m_messages.Enqueue(msg);
	}

	[Button]
	private void Editor_PlayTestMessage()
	{
		Add(null, "Hello world", "This is my greetings to everyone", null, 5f);
	}

	private void OnDisable()
	{
		// Clearing the static queue drops pending messages for every instance.
		m_messages.Clear();
	}

	private void Update()
	{
		if (m_duration <= 0f && !m_source.isPlaying)
		{
			if (m_messages.Count > 0)
			{
				m_currentMessage = m_messages.Dequeue();
				m_duration = m_currentMessage.MinDuration;
				m_image.overrideSprite = m_currentMessage.Sprite;
				m_title.SetTextValue(m_currentMessage.Title.CreateSubformat());
				m_text.SetTextValue(m_currentMessage.Text.CreateSubformat());
				m_source.clip = m_currentMessage.Audio;

				if (m_source.clip != null)
				{
					m_source.Play();
				}

				m_container.SetActive(true);
			}
			else
			{
				m_container.SetActive(false);
			}
		}
		else
		{
			// The countdown keeps running while audio plays, so with MinDuration 5 and an 8-second
			// clip the next message waits for the clip to end.
			m_duration -= Time.deltaTime;
		}
	}
}

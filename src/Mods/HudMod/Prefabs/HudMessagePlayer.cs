/*
 * Queues its HudMessageAsset into HudMessages on demand or on each enable; with m_onlyOnce set, it
 * queues at most once per component instance.
 */
using UnityEngine;

public class HudMessagePlayer : MonoBehaviour
{
	[SerializeField]
	[NotNull]
	private HudMessageAsset m_message;

	[SerializeField]
	private bool m_playOnAwake;

	[SerializeField]
	private bool m_onlyOnce;

	private bool m_wasPlayed;

	[Button]
	private void Editor_ForcePlay()
	{
		// This bypasses m_onlyOnce and leaves m_wasPlayed untouched.
		HudMessageData data = m_message;
		HudMessages.Add(in data);
	}

	private void OnEnable()
	{
		if (m_playOnAwake) Play();
	}

	public void Play()
	{
		if (!m_onlyOnce || !m_wasPlayed)
		{
			HudMessageData data = m_message;
			HudMessages.Add(in data);
			m_wasPlayed = true;
		}
	}
}

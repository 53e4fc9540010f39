/*
 * Each frame, checks whether the online cargo is full. If so, it plays the sound and shows the HUD
 * notification, but at most once per interval.
 */
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Plays a warning when cargo is full.
/// </summary>
public class CargoFullWarning : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private OnlineCargo m_cargo;

	[SerializeField]
	[Tooltip("Inverval in which to repeat warning")]
	private float m_interval = 20f;

	[SerializeField]
	private AudioSource m_errorSound;

	[SerializeField]
	private HudNotification m_errorNotification;

	private float m_lastTime;

	private void Update()
	{
		m_cargo.GetUsage(out var used, out var capacity);
		// A capacity of 0 never warns. m_lastTime starts at 0, so with the default 20 the first
		// warning waits until Time.time passes 20.
		if (capacity > 0 && used >= capacity && Time.time > m_lastTime + m_interval)
		{
			m_lastTime = Time.time;
			if (m_errorSound != null)
			{
				m_errorSound.Play();
			}
			if (m_errorNotification != null)
			{
				HudNotifications.Add(m_errorNotification);
			}
		}
	}
}

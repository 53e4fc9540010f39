/*
 * Keeps a notification in HudNotifications for as long as this component is enabled.
 */
using Rock.Unity;
using UnityEngine;

public class HudNotificationBehaviour : MonoBehaviour
{
	[SerializeField]
	private HudNotification m_notification;

	public HudNotification Notification
	{
		get
		{
			return m_notification;
		}
		set
		{
			OnNotificationChanging(value);
		}
	}

	private void OnEnable()
	{
		AddNotification();
	}

	private void OnDisable()
	{
		RemoveNotification();
	}

	private void AddNotification()
	{
		if (m_notification != null)
		{
			HudNotifications.Add(m_notification);
		}
	}

	private void RemoveNotification()
	{
		if (m_notification != null)
		{
			HudNotifications.Remove(m_notification);
		}
	}

	private void OnNotificationChanging(HudNotification value)
	{
		// When active, the old notification is removed before the swap so it is not left behind.
		// When inactive, OnEnable adds the new one later.
		if (isActiveAndEnabled)
		{
			RemoveNotification();
			m_notification = value;
			AddNotification();
		}
		else
		{
			m_notification = value;
		}
	}
}

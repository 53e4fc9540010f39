/*
 * Invokes a UnityEvent when the notification with the configured name arrives. Awake converts the
 * name to a PropertyName once, so each notification costs a single id comparison.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

public class PlayableNotifyEvent : PlayableNotify
{
    [NotNull, SerializeField]           private string      m_notificationName;
    [SerializeField]                    private UnityEvent  m_event;
        
    private PropertyName m_notification;
        
    private void Awake()
    {
        m_notification = new PropertyName(m_notificationName);
    }
        
    public override void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification.id == m_notification)
            m_event.Invoke();
    }
}

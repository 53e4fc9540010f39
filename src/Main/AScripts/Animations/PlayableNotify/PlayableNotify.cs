/*
 * Base receiver that registers with the assigned PlayableNotifications while enabled and
 * unregisters when disabled. Subclasses decide in OnNotify what each notification triggers.
 */
using UnityEngine;
using UnityEngine.Playables;

public abstract class PlayableNotify : MonoBehaviour, INotificationReceiver
{
    [NotNull, SerializeField]           private PlayableNotifications m_notifications;

    public abstract void OnNotify(Playable origin, INotification notification, object context);

    protected virtual void OnEnable()
    {
        m_notifications.Register(this);
    }

    protected virtual void OnDisable()
    {
        m_notifications.Unregister(this);
    }
}

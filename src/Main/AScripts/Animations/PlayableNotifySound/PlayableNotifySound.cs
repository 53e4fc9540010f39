/*
 * Plays the assigned AudioSource, after a configured delay in seconds, when the named notification
 * arrives. Awake turns the name into a PropertyName, and the editor Reset picks up an AudioSource
 * from the same GameObject.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayableNotifySound : PlayableNotify
{
    [NotNull, SerializeField]           private string          m_notificationName;
    [NotNull, SerializeField]           private AudioSource     m_audio;
    [SerializeField]                    private float           m_delay;
    
    private PropertyName m_notification;
        
    private void Reset()
    {
        m_audio = GetComponent<AudioSource>();
    }
        
    private void Awake()
    {
        m_notification = new PropertyName(m_notificationName);
    }
        
    public override void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification.id == m_notification)
            m_audio.PlayDelayed(m_delay);
    }
}

/*
 * Plays a configured clip on an AudioSource as a one-shot when the named notification arrives, so
 * overlapping triggers layer instead of restarting. Awake turns the name into a PropertyName once.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayableNotifySoundOneShot : PlayableNotify
{
    [NotNull, SerializeField]           private string          m_notificationName;
    [NotNull, SerializeField]           private AudioSource     m_audio;
    [NotNull, SerializeField]           private AudioClip       m_clip;
    [SerializeField]                    private float           m_volumeScale = 1;
    
    private PropertyName m_notification;
        
    private void Reset()
    {
        m_audio = GetComponent<AudioSource>();
        // Defaults the clip to the source's own clip, or null when the GameObject has no
        // AudioSource.
        m_clip = m_audio != null ? m_audio.clip : null;
    }
        
    private void Awake()
    {
        m_notification = new PropertyName(m_notificationName);
    }
        
    public override void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification.id == m_notification)
            m_audio.PlayOneShot(m_clip, m_volumeScale);
    }
}

/*
 * Plays a random clip from m_clips on one of the pooled AudioSource components each time
 * PlayOneShot is called, cycling through m_sources in turn and ignoring calls that come sooner
 * than m_minimumTime after the last accepted one. Enabling the component triggers one play when
 * m_playOnAwake is set.
 */
using UnityEngine;

public class AudioSourcePool : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private AudioClip[] m_clips = EmptyArray<AudioClip>.Value;

    [NotNull]
    [SerializeField]
    private AudioSource[] m_sources = EmptyArray<AudioSource>.Value;

    [SerializeField]
    [Tooltip("Minimum time in seconds between two clips played")]
    private float m_minimumTime;

    [SerializeField]
    private bool m_playOnAwake;

    /// <summary>
    /// Time.time of the last accepted play; it starts at 0, so the first play also needs Time.time
    /// to exceed m_minimumTime.
    /// </summary>
    private float m_lastTime;

    private int m_nextSourceIndex;

    public AudioClip[] Clips { get => m_clips; set => m_clips = value; }

    [Validate("Clips cannot be empty")]
    private bool AreClipsAssigned
    {
        get
        {
            if (m_clips != null)
            {
                return m_clips.Length != 0;
            }
            return false;
        }
    }

    [Validate("Sources cannot be empty")]
    private bool AreSourcesAssigned
    {
        get
        {
            if (m_sources != null)
            {
                return m_sources.Length != 0;
            }
            return false;
        }
    }

    /// <summary>
    /// Fills the pool with every AudioSource on this object and its children.
    /// </summary>
    private void Reset()
    {
        m_sources = GetComponentsInChildren<AudioSource>();
    }

    private void OnEnable()
    {
        if (m_playOnAwake)
        {
            PlayOneShot();
        }
    }

    public void PlayOneShot()
    {
        // Strictly greater: with a minimum of 0.5 and a last play at 10.0, a call at 10.4 is
        // ignored and one at 10.6 plays.
        if (Time.time - m_lastTime > m_minimumTime)
        {
            m_lastTime = Time.time;
            AudioSource audioSource = m_sources[m_nextSourceIndex];
            // Round-robin: with three sources the index goes 0, 1, 2, 0.
            m_nextSourceIndex = (m_nextSourceIndex + 1) % m_sources.Length;
            // Stops the chosen source first, so one still playing from an earlier turn is cut off
            // and restarted with the new clip.
            audioSource.Stop();
            audioSource.clip = m_clips.RandomItem();
            audioSource.Play();
        }
    }
}

/*
 * Plays a randomly chosen clip from a list on one AudioSource, with a random pitch around the
 * source's pitch captured at Awake and an optional random start delay. Playback starts on every
 * enable when m_playOnAwake is set, and other code can call Play, PlayOneShot, PlayIfNotPlaying
 * and Stop. Two validation properties check the setup: at least two clips must be assigned, and
 * the AudioSource's own Play on Awake must be off.
 */
using UnityEngine;

public class AudioPlayRandom : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private AudioSource m_audioSource;

    [SerializeField]
    [Tooltip("Minimum delay in seconds (not used for PlayOneShot)")]
    private float m_minDelay;

    [SerializeField]
    [Tooltip("Maximum delay in seconds (not used for PlayOneShot)")]
    private float m_maxDelay;

    [SerializeField]
    [Tooltip("Random pitch variation when playing sound")]
    private float m_pitchVariation;

    [SerializeField]
    private bool m_playOnAwake = true;

    [NotNull]
    [SerializeField]
    private AudioClip[] m_clips = EmptyArray<AudioClip>.Value;

    /// <summary>
    /// Holds the index of the previous pick across calls and is passed by reference to
    /// SetRandomClip; it is -1 before the first play.
    /// </summary>
    private int m_lastPlayedClip = -1;

    /// <summary>
    /// float.Epsilon marks that Awake has not yet captured the source pitch; until then PitchRange
    /// reads the live pitch instead.
    /// </summary>
    private float m_originalPitch = float.Epsilon;

    public AudioSource AudioSource => m_audioSource;

    public bool PlayOnAwake => m_playOnAwake;

    public AudioClip[] Clips { get => m_clips; set => m_clips = value; }

    [Display(36)]
    protected string PitchRange
    {
        get
        {
            // For example, a pitch of 1 and a variation of 0.1 display as "0.9 - 1.1"; with no
            // source assigned the base is 0.
            float pitch = ((m_originalPitch != float.Epsilon) ? m_originalPitch : ((!(m_audioSource != null)) ? 0f : m_audioSource.pitch));
            return $"{pitch - m_pitchVariation} - {pitch + m_pitchVariation}";
        }
    }

    [Validate("At least two audio clips must be assigned")]
    protected bool AreClipsValid
    {
        get
        {
            if (m_clips != null)
            {
                return !(m_clips.Length < 2);
            }
            return false;
        }
    }

    [Validate("Play on Awake should be disabled for the AudioSource")]
    protected bool ValidatePlayInAwake
    {
        get
        {
            if (!(m_audioSource == null))
            {
                return !m_audioSource.playOnAwake;
            }
            return true;
        }
    }

    /// <summary>
    /// When the component is reset in the editor, it picks up an AudioSource on the same GameObject
    /// and leaves the field null if there is none.
    /// </summary>
    private void Reset()
    {
        TryGetComponent<AudioSource>(out m_audioSource);
    }

    private void Awake()
    {
        m_originalPitch = m_audioSource.pitch;
    }

    private void OnEnable()
    {
        if (m_playOnAwake)
        {
            Play();
        }
    }

    public void Play()
    {
        if (m_audioSource.isActiveAndEnabled)
        {
            m_audioSource.SetRandomPitch(m_originalPitch, m_pitchVariation);
            m_audioSource.SetRandomClip(m_clips, ref m_lastPlayedClip);
            // The delay is used only when the maximum is above zero, and it is then drawn between
            // the minimum and the maximum.
            if (m_maxDelay > 0f)
            {
                m_audioSource.PlayDelayed(Random.Range(m_minDelay, m_maxDelay));
            }
            else
            {
                m_audioSource.Play();
            }
        }
    }

    public void PlayOneShot()
    {
        if (m_audioSource.isActiveAndEnabled)
        {
            m_audioSource.SetRandomPitch(m_originalPitch, m_pitchVariation);
            m_audioSource.SetRandomClip(m_clips, ref m_lastPlayedClip);
            m_audioSource.PlayOneShot();
        }
    }

    public void PlayIfNotPlaying()
    {
        if (!m_audioSource.isPlaying)
        {
            Play();
        }
    }

    public void Stop()
    {
        m_audioSource.Stop();
    }
}

/*
 * Fades an AudioSource in when this component is enabled and out when it is disabled, picking a
 * random clip and pitch whenever playback starts. Fades advance in one static queue that is
 * processed once per frame at the end of LateUpdate, and m_inQueue keeps an instance from being
 * queued twice. The AudioSource is enabled only while it plays and is disabled once it stops.
 * Awake stores the source's volume and pitch; these are the target for fading in and the centre
 * for pitch variation.
 */
using System.Collections.Generic;
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Allows fading in and out audio sources. The can be set to play random audio clips or given a speficif one.
/// </summary>
public class AudioFade : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private AudioSource m_source;

	[SerializeField]
	[Tooltip("Fade in duration in seconds")]
	private float m_fadeIn;

	/// <summary>
	/// Zero stops the sound at once on disable; a positive value fades out over that many seconds.
	/// </summary>
	[SerializeField]
	[Tooltip("Fade out duration in seconds, negative value disables fade out - allows audio to finish playing")]
	private float m_fadeOut = -1f;

	[SerializeField]
	[Tooltip("Random pitch variation when playing sound")]
	private float m_pitchVariation;

	[NotNull]
	[SerializeField]
	private AudioClip[] m_clips = EmptyArray<AudioClip>.Value;

	private float m_originalVolume;

	private float m_originalPitch;

	private bool m_inQueue;

	private static Queue<AudioFade> m_running;

	/// <summary>
	/// Kept between plays and passed by reference to SetRandomClip; -1 means no clip has been
	/// played yet.
	/// </summary>
	private int m_lastPlayedClip = -1;

	public AudioSource Source
	{
		get
		{
			return m_source;
		}
		set
		{
			m_source = value;
		}
	}

	public float OriginalVolume
	{
		get
		{
			return m_originalVolume;
		}
		set
		{
			m_originalVolume = value;
		}
	}

	public float FadeIn
	{
		get
		{
			return m_fadeIn;
		}
		set
		{
			m_fadeIn = value;
		}
	}

	public float FadeOut
	{
		get
		{
			return m_fadeOut;
		}
		set
		{
			m_fadeOut = value;
		}
	}

	[DisplayPlay(70)]
	public bool IsPlaying => m_source.isPlaying;

	[Display(76)]
	public bool IsFading => m_inQueue;

	[Display(82)]
	public int FadeQueueSize => m_running.Count;

	[Display(88)]
	protected string PitchRange
	{
		get
		{
			// Before Awake has stored a pitch, the live source pitch is shown. A pitch of 1 with a
			// variation of 0.1 shows "0.9 - 1.1".
			float pitch = ((m_originalPitch != 0f) ? m_originalPitch : ((!(m_source != null)) ? 0f : m_source.pitch));
			return $"{pitch - m_pitchVariation} - {pitch + m_pitchVariation}";
		}
	}

	[Validate("Play on Awake should be disabled for the AudioSource")]
	protected bool ValidatePlayInAwake
	{
		get
		{
			if (m_source != null)
			{
				return !m_source.playOnAwake;
			}
			return true;
		}
	}

	[Validate("Source is looping and fade out is disabled, audio will play forever")]
	protected bool ValidateLoop
	{
		get
		{
			if (m_source != null)
			{
				if (m_fadeOut < 0f)
				{
					return !m_source.loop;
				}
				return true;
			}
			return true;
		}
	}

	[Validate("AudioSource should be disabled, it's enabled only when needed to improve performance")]
	protected bool ValidateSourceDisabled
	{
		get
		{
			if (!Application.isPlaying)
			{
				if (!(m_source != null))
				{
					return true;
				}
				return !m_source.enabled;
			}
			return true;
		}
	}

	[Validate("Source.clip is null and Clips are empty, nothing will be played")]
	protected bool ValidateClips
	{
		get
		{
			if (m_source != null && m_source.clip == null)
			{
				return m_clips.Length != 0;
			}
			return true;
		}
	}

	[Validate("AudioFade is not compatible with AudioCulling, AudioFade should be disabled by higher level system")]
	protected bool ValidateCulling
	{
		get
		{
			AudioCulling result;
			return !TryGetComponent<AudioCulling>(out result);
		}
	}

	static AudioFade()
	{
		m_running = new Queue<AudioFade>(128);
		// Subscribed once for the whole type, so a single callback drives every instance.
		ApplicationCallbacks.EndLateUpdate += OnStaticUpdate;
	}

	private void Awake()
	{
		m_originalVolume = m_source.volume;
		m_originalPitch = m_source.pitch;
	}

	private void OnEnable()
	{
		if (!m_source.gameObject.activeInHierarchy)
		{
			return;
		}
		// Without a fade-in, the sound starts at full volume. A one-shot clip is still queued so
		// that UpdateFade can disable the source when the clip ends.
		if (m_fadeIn <= 0f)
		{
			m_source.volume = m_originalVolume;
			if (!m_source.isPlaying)
			{
				m_source.SetRandomPitch(m_originalPitch, m_pitchVariation);
				m_source.SetRandomClip(m_clips, ref m_lastPlayedClip);
				m_source.enabled = true;
				m_source.Play();
			}
			if (!m_source.loop)
			{
				Enqueue(this);
			}
			return;
		}
		// A source that is already playing, for example during a fade-out, keeps its current
		// volume and fades up from there.
		if (!m_source.isPlaying)
		{
			m_source.SetRandomPitch(m_originalPitch, m_pitchVariation);
			m_source.SetRandomClip(m_clips, ref m_lastPlayedClip);
			m_source.volume = 0f;
			m_source.enabled = true;
			m_source.Play();
		}
		Enqueue(this);
	}

	private void OnDisable()
	{
		if (!m_source.isActiveAndEnabled || !m_source.isPlaying)
		{
			m_source.enabled = false;
			return;
		}
		// A positive or negative fade-out leaves the source playing and queues it, and UpdateFade
		// takes the fade-out branch because this component is now disabled.
		if (m_fadeOut == 0f)
		{
			m_source.Stop();
			m_source.enabled = false;
			return;
		}
		Enqueue(this);
	}

	/// <summary>
	/// Returns whether the instance should stay queued. The this == null check catches a destroyed
	/// component still in the queue.
	/// </summary>
	private bool UpdateFade()
	{
		if (this == null || m_source == null)
		{
			return false;
		}
		if (!m_source.isActiveAndEnabled || !m_source.isPlaying)
		{
			m_source.enabled = false;
			return false;
		}
		if (isActiveAndEnabled)
		{
			// The rate is absolute, not scaled by the stored volume: with a 2 s fade-in and a
			// stored volume of 0.5, full volume is reached after 1 s.
			float volume = Mathf.Min(m_originalVolume, m_source.volume + Time.deltaTime / m_fadeIn);
			m_source.volume = volume;
			if (!(volume < m_originalVolume))
			{
				// A looping sound leaves the queue once it reaches full volume. A one-shot stays
				// queued so its source is disabled when playback ends.
				return !m_source.loop;
			}
			return true;
		}
		if (m_fadeOut >= 0f)
		{
			// The volume drops by deltaTime / m_fadeOut each frame; on reaching zero the sound is
			// stopped and the source disabled.
			float volume = Mathf.Max(0f, m_source.volume - Time.deltaTime / m_fadeOut);
			m_source.volume = volume;
			if (volume > 0f)
			{
				return true;
			}
			m_source.Stop();
			m_source.enabled = false;
			return false;
		}
		// With fade-out disabled, a one-shot stays queued until it finishes on its own.
		return !m_source.loop;
	}

	private static void Enqueue(AudioFade fade)
	{
		if (!fade.m_inQueue)
		{
			fade.m_inQueue = true;
			m_running.Enqueue(fade);
		}
	}

	private static void OnStaticUpdate()
	{
		// Only the entries present at the start are processed, so each instance updates at most
		// once per frame and any entry put back waits until the next frame.
		int count = m_running.Count;
		for (int i = 0; i < count; i++)
		{
			AudioFade audioFade = m_running.Dequeue();
			audioFade.m_inQueue = audioFade.UpdateFade();
			if (audioFade.m_inQueue)
			{
				m_running.Enqueue(audioFade);
			}
		}
	}
}

using UnityEngine;

/// <summary>
/// Directly controls audio source volume linearly.
/// </summary>
public struct AudioCrossfade
{
	public readonly AudioSource Source;

	public float MaxVolume;

	private float m_normalizedFadeSpeed;

	private float m_normalizedTargetLevel;

	/// <summary>
	/// Constructs a crossfade with given max volume.
	/// </summary>
	public AudioCrossfade(AudioSource source, float maxVolume)
	{
		Source = source;
		MaxVolume = maxVolume;
		m_normalizedFadeSpeed = 0f;
		m_normalizedTargetLevel = 0f;
	}

	/// <summary>
	/// Constructs a crossfade, captures current volume as max volume.
	/// </summary>
	public AudioCrossfade(AudioSource source)
		: this(source, source.volume)
	{
	}

	/// <summary>
	/// Updates fade, returns true if it will continue animating.
	/// </summary>
	public bool Update(float deltaTime)
	{
		if (m_normalizedFadeSpeed > 0f)
		{
			float volume = Source.volume;
			float targetVolume = MaxVolume * m_normalizedTargetLevel;
			// Speed is a fraction of MaxVolume per second, e.g. speed 0.5 with MaxVolume 0.8 moves
			// 0.4 volume per second.
			float step = MaxVolume * m_normalizedFadeSpeed * deltaTime;
			if (Mathf.Abs(targetVolume - volume) > step)
			{
				SetVolume(volume + Mathf.Sign(targetVolume - volume) * step);
				return true;
			}
			// Snaps to the target once it is within one step, so it never overshoots; after this
			// the fade reports finished.
			SetVolume(targetVolume);
		}
		return false;
	}

	private void SetVolume(float volume)
	{
		Source.volume = volume;
		// Reaching exactly zero stops playback, so a fade out to 0 ends the sound.
		if (volume == 0f && Source.isPlaying)
		{
			Source.Stop();
		}
	}

	/// <summary>
	/// Initializes fade effect through speed of change of volume.
	/// </summary>
	public void FadeSpeed(float normalizedLevel, float fadeSpeed)
	{
		m_normalizedTargetLevel = Mathf.Clamp01(normalizedLevel);
		m_normalizedFadeSpeed = Mathf.Max(fadeSpeed);
	}

	/// <summary>
	/// Initializes fade effect through fade duration.
	/// </summary>
	public void Fade(float normalizedLevel, float fadeDuration)
	{
		if (fadeDuration > 0f)
		{
			// Speed covers the remaining normalized distance in the duration, e.g. volume 0.2 of
			// max 0.8 to level 1 over 3 s gives 0.75 / 3 = 0.25 per second.
			FadeSpeed(normalizedLevel, Mathf.Abs(normalizedLevel - Source.volume / MaxVolume) / fadeDuration);
			return;
		}
		m_normalizedTargetLevel = Mathf.Clamp01(normalizedLevel);
		m_normalizedFadeSpeed = 0f;
		SetVolume(normalizedLevel * MaxVolume);
	}

	/// <summary>
	/// Initializes fade effect through fade duration.
	/// </summary>
	public void FadeIn(float fadeDuration)
	{
		Fade(1f, fadeDuration);
	}

	/// <summary>
	/// Initializes fade effect through fade duration.
	/// </summary>
	public void FadeOut(float fadeDuration)
	{
		Fade(0f, fadeDuration);
	}

	/// <summary>
	/// Initializes fade effect through speed of change of volume.
	/// </summary>
	public void FadeInSpeed(float fadeSpeed)
	{
		FadeSpeed(1f, fadeSpeed);
	}

	/// <summary>
	/// Initializes fade effect through speed of change of volume.
	/// </summary>
	public void FadeOutSpeed(float fadeSpeed)
	{
		FadeSpeed(0f, fadeSpeed);
	}
}

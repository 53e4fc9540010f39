/*
 * Plays one-shot clips on a single AudioSource and disables that source after the latest clip
 * should have ended. m_turnOffTime keeps the latest end time, and a new delayed disable is
 * scheduled only when a clip would end after it.
 */
using Rock.Attributes;
using Rock.Scheduling;
using UnityEngine;

/// <summary>
/// Player of 3D sounds.
/// </summary>
public class AudioOneShotPlayer : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private AudioSource m_audioSource;

	private long m_version;

	private float m_turnOffTime;

	private void Awake()
	{
		if (Time.time > m_turnOffTime)
		{
			m_audioSource.enabled = false;
		}
	}

	public void PlayRandom(AudioList audioList)
	{
		// The list must not be empty: Random.Range(0, 0) returns 0 and indexing the empty array
		// then throws.
		int index = Random.Range(0, audioList.AudioClipList.Length);
		PlayOneShot(audioList.AudioClipList[index].AudioClip, audioList.AudioClipList[index].Volume);
	}

	public void PlayOneShot(AudioClip clip, float volume)
	{
		float endTime = Time.time + clip.length;
		if (endTime > m_turnOffTime)
		{
			this.OnUpdate(clip.length, delegate(AudioOneShotPlayer s)
			{
				s.DisableAudioSource();
			}, (AudioOneShotPlayer s) => ref s.m_version, m_audioSource.ignoreListenerPause);
			m_turnOffTime = endTime;
		}
		m_audioSource.enabled = true;
		m_audioSource.PlayOneShot(clip, volume);
	}

	private void DisableAudioSource()
	{
		m_audioSource.enabled = false;
	}
}

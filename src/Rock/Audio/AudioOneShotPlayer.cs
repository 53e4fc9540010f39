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
		int num = Random.Range(0, audioList.AudioClipList.Length);
		PlayOneShot(audioList.AudioClipList[num].AudioClip, audioList.AudioClipList[num].Volume);
	}

	public void PlayOneShot(AudioClip clip, float volume)
	{
		float num = Time.time + clip.length;
		if (num > m_turnOffTime)
		{
			this.OnUpdate(clip.length, delegate(AudioOneShotPlayer s)
			{
				s.DisableAudioSource();
			}, (AudioOneShotPlayer s) => ref s.m_version, m_audioSource.ignoreListenerPause);
			m_turnOffTime = num;
		}
		m_audioSource.enabled = true;
		m_audioSource.PlayOneShot(clip, volume);
	}

	private void DisableAudioSource()
	{
		m_audioSource.enabled = false;
	}
}

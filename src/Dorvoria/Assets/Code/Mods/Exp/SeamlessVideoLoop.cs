/*
 * Plays a clip without gaps by alternating two VideoPlayers, preparing one while the other plays;
 * looping is off so a finished clip shows as not playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;

public class SeamlessVideoLoop : MonoBehaviour
{
	[NotNull, SerializeField]
	VideoPlayer m_first;
	[NotNull, SerializeField]
	VideoPlayer m_second;
	[NotNull, SerializeField]
	AudioSource m_audio;

	void Awake()
	{
		m_first.isLooping = false;
		m_second.isLooping = false;
	}

	void OnEnable()
	{
		StartCoroutine(Playback());
	}

	void OnDisable()
	{
		StopAllCoroutines();
		if (m_first != null) m_first.Stop();
		if (m_second != null) m_second.Stop();
	}

	void OnApplicationQuit()
	{
		DestroyImmediate(m_first, true);
		DestroyImmediate(m_second, true);
	}

	IEnumerator Playback()
	{
		m_first.Prepare();
		while (!m_first.isPrepared) yield return null;

		m_audio.Play();
		m_first.Play();
		m_second.Prepare();

		var active = m_first;
		var other = m_second;

		while (true)
		{
			if (!active.isPlaying)
			{
				other.Play();
				// Waiting two frames lets the next player show its first frame before the finished
				// one is stopped and re-prepared.
				yield return null;
				yield return null;
				active.Stop();
				active.Prepare();
				MathUtil.Swap(ref active, ref other);
			}

			yield return null;
		}
	}
}

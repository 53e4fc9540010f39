using System;
using UnityEngine;

/// <summary>
/// Behaviour to easily create lists of audioclips and their volumes.
/// </summary>
public class AudioList : MonoBehaviour
{
	/// <summary>
	/// Structure to bundle an AudioClip with a volume scale.
	/// </summary>
	[Serializable]
	public struct AudioClipData
	{
		public AudioClip AudioClip;

		[Range(0f, 1f)]
		[Tooltip("The volume scale. It uses the AudioSources Volume and scales it by this value")]
		public float Volume;
	}

	public AudioClipData[] AudioClipList = EmptyArray<AudioClipData>.Value;
}

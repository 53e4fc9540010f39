/*
 * Flattens the clips of all ranges, in range order, into one crossfade graph, so each range owns a
 * contiguous block of clip indices. Each frame the first range containing the current activity is
 * found. When that range changes, the graph crossfades to a random clip in the range's block over
 * its CrossfadeDuration. The graph is built in Awake and destroyed in OnDestroy, and the activity
 * source is looked up in OnEnable.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Plays audio that crossfades with seismic activity
/// </summary>
public class SeismicAudio : MonoBehaviour
{
	[Serializable]
	public struct Range
	{
		[Range(0, 1)]
		public float ActivityFrom;

		[Range(0, 1)]
		public float ActivityTo;

		public float CrossfadeDuration;
		
		[NotNull]
		public AudioClip[] Clips;
	}
	
	[NotNull]
	[SerializeField] 
	private AudioSource m_source;

	[SerializeField]
	private float m_fadeOutDuration = 3f;

	[SerializeField]
	private Range[] m_ranges = EmptyArray<Range>.Value;

	[Validate("At least one range must be defined")]
	private bool HasAtLeastOneRange => this.m_ranges.Length != 0;
	
	[Validate("Each range must have at least on clip")]
	private bool RangesHaveClips => this.m_ranges.All(s => s.Clips.Length != 0);
	
	[Validate("Activity from must be smaller than activity to or equal")]
	private bool RangesAreValid => this.m_ranges.All(s => s.ActivityFrom <= s.ActivityTo);

	private IslandSeismicActivity m_activity;
	private AudioCrossfadeGraph m_graph;
	/// <summary>
	/// -1 means no range matched. Because it starts at -1, activity outside every range on the
	/// first frame triggers no crossfade.
	/// </summary>
	private int m_currentRange = -1;

	[DisplayPlay] public bool IsPlaying => m_graph.IsPlaying;
	[DisplayPlay] public int CurrentClipIndex => m_graph.CurrentClipIndex;
	[DisplayPlay] private System.Collections.Generic.IEnumerable<float> Weights =>
		Enumerable.Range(0, m_graph.ClipPlayables.Count)
		.Select(i => this.m_graph.Mixer.GetInputWeight(i));

	private void Awake()
	{
		m_graph = new AudioCrossfadeGraph();
		m_graph.Create(m_source, this.m_ranges.SelectMany(s => s.Clips).ToArray());
	}

	private void OnDestroy()
	{
		m_graph.Destroy();
		m_graph = null;
	}

	private void OnEnable()
	{
		m_activity = Island.Current.GetComponent<IslandSeismicActivity>();
	}

	private void Update()
	{
		var rangeIndex = GetRangeIndex(m_activity.Activity, out int clipIndex, out int clipCount, out float fadeTime);
		if (rangeIndex != this.m_currentRange)
		{
			m_currentRange = rangeIndex;
			// Integer Random.Range excludes its max, so the choice falls in
			// clipIndex..clipIndex+clipCount-1. When no range matches, the values are -1 and 1, so
			// -1 is passed.
			this.m_graph.Crossfade(UnityEngine.Random.Range(clipIndex, clipIndex + clipCount), fadeTime);
		}
	}

	/// <summary>
	/// Overlapping ranges resolve to the earliest one. For example, with ranges holding 2 and 3
	/// clips and activity inside only the second, the method returns 1 with clipIndex 2 and
	/// clipCount 3.
	/// </summary>
	private int GetRangeIndex(float activity, out int clipIndex, out int clipCount, out float fadeTime)
	{
		clipIndex = 0;
		for (int i = 0; i < this.m_ranges.Length; i++)
		{
			var range = this.m_ranges[i];
			if (activity >= range.ActivityFrom && activity <= range.ActivityTo) {
				clipCount = range.Clips.Length;
				fadeTime = range.CrossfadeDuration;
				return i;
			}

			// This skips past the clips of ranges that did not match, which keeps clipIndex
			// aligned with the flattened array built in Awake.
			clipIndex += range.Clips.Length;
		}

		// When no range matches, m_fadeOutDuration is used as the fade time.
		clipIndex = -1;
		clipCount = 1;
		fadeTime = this.m_fadeOutDuration;
		return -1;
	}
}

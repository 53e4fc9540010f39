/*
 * Drives a PlayableDirector by hand so the timeline position follows the current island's state
 * and its progress within that state. Each state takes m_framesPerState frames, in the order of
 * m_states. Update turns the state index plus normalized time into seconds using the asset's frame
 * rate, then evaluates the director. Also runs in edit mode, with editor buttons to fill and
 * rotate the state list.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[ExecuteInEditMode]
[RequireComponent(typeof(PlayableDirector))]
public class IslandTimeline : MonoBehaviour
{
	[SerializeField]
	[Tooltip("Number of frames per island state in timeline")]
	private int m_framesPerState = 100;

	[SerializeField]
	[Tooltip("Island states in same order as in timeline")]
	private IslandState[] m_states = EmptyArray<IslandState>.Value;

	private PlayableDirector m_director;

	private string m_name;

	[Display]
	public IslandState CurrentState
	{
		get
		{
			if (!(Island.Current != null))
			{
				return null;
			}
			return Island.Current.State;
		}
	}

	[Display]
	public float CurrentFrame
	{
		get
		{
			if (!TryGetTime(out var stateNormalizedTime))
			{
				// -1 when there is no current state or it is not listed in m_states.
				return -1f;
			}
			return stateNormalizedTime;
		}
	}

	[Button(ButtonFlags.AlwaysEnabled, null, null)]
	private void Editor_FillStates()
	{
		m_states = Island.Current.States.ToArray();
	}

	[Button(ButtonFlags.AlwaysEnabled, null, null)]
	private void Editor_CycleStates()
	{
		// Rotates right by one, so [A, B, C] becomes [C, A, B]; Array.Copy handles the overlapping
		// ranges.
		if (m_states != null && m_states.Length > 1)
		{
			IslandState islandState = m_states[m_states.Length - 1];
			Array.Copy(m_states, 0, m_states, 1, m_states.Length - 1);
			m_states[0] = islandState;
		}
	}

	private void Awake()
	{
		m_director = GetComponent<PlayableDirector>();
		m_name = base.name;
	}

	private bool TryGetTime(out float stateNormalizedTime)
	{
		Island current = Island.Current;
		if (current != null && current.State != null)
		{
			int stateIndex = Array.IndexOf(m_states, current.State);
			if (stateIndex >= 0)
			{
				// The integer part selects the state and the fraction is progress: index 2 with
				// NormalizedTime 0.25 gives 2.25.
				stateNormalizedTime = stateIndex + current.NormalizedTime;
				return true;
			}
		}
		stateNormalizedTime = 0f;
		return false;
	}

	private void Update()
	{
		if (DevSettings.Instance.DisableIslandTimeline)
		{
			return;
		}
		// Manual mode stops the director advancing by itself, so only the time set below is shown.
		m_director.timeUpdateMode = DirectorUpdateMode.Manual;
		if (TryGetTime(out var stateNormalizedTime))
		{
			// Used when the asset is neither a TimelineAsset nor an AnimationPlayableAsset.
			double frameRate = 60.0;
			if (m_director.playableAsset.TryCast<TimelineAsset>(out var timelineAsset))
			{
				frameRate = timelineAsset.editorSettings.frameRate;
			}
			else if (m_director.playableAsset.TryCast<AnimationPlayableAsset>(out var animationPlayableAsset))
			{
				frameRate = animationPlayableAsset.clip.frameRate;
			}
			// With 100 frames per state, 2.25 and 60 fps this gives 225 frames, or 3.75 seconds.
			m_director.time = (double)((float)m_framesPerState * stateNormalizedTime) / frameRate;
			// Evaluate applies the new time at once, because manual mode does not evaluate on its
			// own.
			m_director.Evaluate();
		}
	}
}

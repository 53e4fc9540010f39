/*
 * Drives a PlayableDirector by hand from the current island state's elapsed time, also in edit
 * mode, instead of letting it run on its own clock.
 */
using UnityEngine;
using UnityEngine.Playables;

[ExecuteInEditMode]
[RequireComponent(typeof(PlayableDirector))]
public class IslandPlayableTimeScale : MonoBehaviour
{
	private PlayableDirector m_director;

	[Tooltip("Absolute duration in seconds")]
	public float AbsoluteDuration;

	[Tooltip("Relative duration as fraction of island state length")]
	public float RelativeDuration = 1f;

	private void Awake()
	{
		m_director = GetComponent<PlayableDirector>();
	}

	private void Update()
	{
		m_director.timeUpdateMode = DirectorUpdateMode.Manual;
		float value = 0f;
		Island current = Island.Current;
		if (current != null && current.State != null)
		{
			// Progress runs over AbsoluteDuration plus RelativeDuration times the state length.
			// For example, 30 s into a 60 s state with 0 and 1 gives 0.5, halfway through the
			// timeline.
			value = current.StateElapsedTime / (AbsoluteDuration + RelativeDuration * current.State.LengthSeconds);
		}
		m_director.time = (double)value * m_director.duration;
		m_director.Evaluate();
	}
}

/*
 * Each frame, works out which lava stage the island is in and turns a list of objects on or off
 * depending on whether that stage is one of the flags chosen in m_activeInStates. The stage comes
 * from the first source in a sorted list that is still active, and is DestroyedEverything when
 * none are.
 */
using UnityEngine;

public class LavaSourceActivation : MonoBehaviour
{
	[System.Flags]
	public enum States
	{
		None = 0,
		Default = (1 << 0),
		DestroyedA = (1 << 1),
		DestroyedAB = (1 << 2),
		DestroyedABC = (1 << 3),
		DestroyedEverything = (1 << 4),
	}

	public States ActiveStates
	{
		get => m_activeInStates;
		set => m_activeInStates = value;
	}

	[Display(39)]
	public bool IsActive => m_isActive;

	[Display(45)]
	public States CurrentState => GetCurrentState(Island.Current.LavaSources);

	[Tooltip("States in which are the objects active")]
	[SerializeField] private States m_activeInStates = States.Default;

	[Tooltip("Objects to activate or deactivate"), NotNull]
	[SerializeField] private Object[] m_objects = EmptyArray<Object>.Value;

	private bool m_isActive;

	private void Update()
	{
		// The current state has a single bit set, so a nonzero overlap means it is one of the
		// chosen flags.
		m_isActive = (CurrentState & m_activeInStates) != 0;
		((System.ReadOnlySpan<Object>)m_objects).SetActive(m_isActive);
	}

	public static States GetCurrentState(ArrayReader<LavaSource> sortedLavaSources)
	{
		for (int i = 0; i < sortedLavaSources.Count; i++)
		{
			if (sortedLavaSources[i].IsSourceActive)
			{
				// Example: if sources 0 and 1 are inactive and source 2 is active, this returns 1
				// << 2, which is DestroyedAB.
				return (States)(1 << i);
			}
		}
		return States.DestroyedEverything;
	}
}

/*
 * On each frame where the lava win condition holds, replaces the current island's states with a
 * list that ends in its normal state. It does nothing when there is no island or the island has
 * only one state.
 */
using System.Linq;
using UnityEngine;

public class IslandZalrotecStopEruptions : MonoBehaviour
{
	private void Update()
	{
		if (LavaSource.CheckWinCondition())
		{
			SetPeacefulIsland();
		}
	}

	public static void SetPeacefulIsland()
	{
		Island current = Island.Current;
		if (current == null || current.States.Count == 1)
		{
			return;
		}
		if (current.State == current.BeforeEruptionState)
		{
			current.SetStates(new IslandState[1] { current.NormalState }, 0, forceReactivate: true);
		}
		else if (current.State == current.NormalState)
		{
			current.SetStates(new IslandState[1] { current.NormalState }, 0, forceReactivate: false);
		}
		else if (current.State != current.EruptionState && current.States[0] != current.State)
		{
			// Keeps the cycle's leading states up to the normal state and appends the normal
			// state; the eruption state, or a state already first in the list, is left as it is.
			current.SetStates(current.StateCycle.TakeWhile((IslandState s) => s != current.NormalState).Append(current.NormalState).ToArray(), 0, forceReactivate: false);
		}
	}
}

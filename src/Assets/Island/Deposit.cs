/*
 * Deposit asset giving the average item yield, its spread, and the island states in which it
 * generates items. A null state counts as matching.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Island/Deposit")]
public class DepositDefinition : Definition
{
	[NotNull, Tooltip("Deposit will generate items in these island states")]
	public IslandState[] States;
	[Tooltip("Average item amount at this deposit")]
	public float Yield = 5f;
	[Tooltip("Range of generated amount: Yield ± YieldDeviation")]
	public float YieldDeviation = 2f;

	public bool SpawnsInState(IslandState state)
	{
		return state == null || Array.IndexOf(States, state) != -1;
	}
}

/*
 * Deposit spawn settings for one island state: an average deposit count plus a deviation applied
 * either way.
 */
using UnityEngine;

public class IslandDepositGroupSettings : MonoBehaviour
{
	[Tooltip("The island state to which this settings apply")]
	public IslandState State;

	[Tooltip("Plus minus deposits spawned")]
	public float Deviation;

	[Tooltip("Average number of deposits spawned")]
	public float DepositCount = 1f;
}

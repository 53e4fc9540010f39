/*
 * Item definition for a battery, holding its energy when fully charged.
 */
using UnityEngine;

public class BatteryDefinition : ItemDefinition
{
	[Tooltip("Energy of the battery when fully charged")]
	public int Energy = 100;
}

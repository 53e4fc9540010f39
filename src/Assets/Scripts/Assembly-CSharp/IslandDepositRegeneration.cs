/*
 * Clears and respawns island ore deposits when the island reaches the state this component is set
 * for, and only on the server. A spawn picks a count for each deposit group, either from group
 * settings matching the state or from the min/max fraction set here, and respawns that many
 * randomly chosen locations. RegenerateCycle replays each state in the island's coming cycle
 * through every matching component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class IslandDepositRegeneration : IslandBehaviour
{
	private static List<IslandDepositGroupSettings> m_tmpGroup = new List<IslandDepositGroupSettings>(8);

	public IslandState State;

	[Tooltip("Wipes all deposite before spawning")]
	public bool Wipe;

	/// <summary>
	/// Used as a fraction of a group's deposits; a spawn happens only when SpawnMaxAmount is above
	/// zero.
	/// </summary>
	public float SpawnMinAmount;

	public float SpawnMaxAmount;

	public override void OnStateChanged(Island island)
	{
		if (State == island.State)
		{
			Regenerate();
		}
	}

	public void Regenerate()
	{
		if (NetworkServer.active)
		{
			if (Wipe)
			{
				WipeDeposits();
			}
			if (SpawnMaxAmount > 0f)
			{
				SpawnDeposits(State, SpawnMinAmount, SpawnMaxAmount);
			}
		}
	}

	[Button(tooltip: "Wipes all deposits on island")]
	private void Editor_Wipe()
	{
		WipeDeposits();
	}

	[Button(tooltip: "Runs ore wipe (when Wipe is checked) and ore regeneration.")]
	private void Editor_Regenerate()
	{
		Regenerate();
	}

	[Button(tooltip: "Runs ore regeneration for all island states until it reaches current state again")]
	private void Editor_RegenerateCycle()
	{
		RegenerateCycle();
	}

	public static void WipeDeposits()
	{
		if (NetworkServer.active)
		{
			foreach (IslandDepositGroup instance in IslandDepositGroup.Instances)
			{
				foreach (RegenerationLocation regenerationLocation in instance.Deposits)
				{
					if (regenerationLocation != null)
					{
						regenerationLocation.Clear();
					}
				}
			}
		}
	}

	public static void RegenerateCycle()
	{
		if (Island.Current != null)
		{
			if (NetworkServer.active)
			{
				IslandDepositRegeneration[] regenerations = UnityEngine.Object.FindObjectsByType<IslandDepositRegeneration>(FindObjectsSortMode.None);
				// States are taken in cycle order, and every component whose State matches a step
				// regenerates, so one state may trigger several components.
				foreach (IslandState nextStateCycle in Island.Current.NextStateCycle)
				{
					foreach (IslandDepositRegeneration islandDepositRegeneration in regenerations)
					{
						if (islandDepositRegeneration.State == nextStateCycle)
						{
							islandDepositRegeneration.Regenerate();
						}
					}
				}
			}
		}
		else
		{
			Debug.LogError("Missing island object or it has null island state, make sure there's object with Island component in scene");
		}
	}

	public static void SpawnDeposits(IslandState currentState, float minAmount, float maxAmount)
	{
		foreach (IslandDepositGroup instance in IslandDepositGroup.Instances)
		{
			int count;
			// With settings, the count is their DepositCount plus Gaussian noise scaled by
			// Deviation, rounded; it is not clamped to the group size.
			if (TryGetGroupSettings(instance.gameObject, currentState, out var group))
			{
				count = Mathf.RoundToInt(group.DepositCount + RandomUtil.GaussianValue * group.Deviation);
			}
			else
			{
				// Without settings the fraction is centred between min and max. With min 0.2, max
				// 0.6 and 10 deposits, the centre is 0.4 and half-range 0.2; a Gaussian value of
				// 0.5 gives 0.5, so 5 deposits. A value of 4 clamps to 1, so all 10.
				float halfRange = (maxAmount - minAmount) * 0.5f;
				count = Mathf.RoundToInt(Mathf.Clamp01(minAmount + halfRange + RandomUtil.GaussianValue * halfRange) * instance.Deposits.Length);
			}
			foreach (RegenerationLocation item in instance.Deposits.Random(count))
			{
				item.Respawn(currentState);
			}
		}
	}

	private static bool TryGetGroupSettings(GameObject groupObj, IslandState state, out IslandDepositGroupSettings group)
	{
		if (groupObj != null)
		{
			groupObj.GetComponents(m_tmpGroup);
			// The first settings component whose State matches wins.
			foreach (IslandDepositGroupSettings item in m_tmpGroup)
			{
				if (item.State == state)
				{
					group = item;
					return true;
				}
			}
			m_tmpGroup.Clear();
		}
		group = null;
		return false;
	}
}

/*
 * Listens to every MiningEvent from startup and turns mined ore into stats and achievements.
 * Mining by the local player updates local achievements from the item's MinedStat property. On the
 * server, the miner's ore and item stats go up and the item's mining achievement is completed for
 * everyone. Events with no item or a non-positive amount are ignored.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Class for handling mining achievements for various items.
/// </summary>
public static class DepositMinedAchievements
{
	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		MiningEvent.Mined += OnMined;
	}

	public static void OnMined(MiningEvent data)
	{
		// A server process whose own local player mined runs both branches below.
		bool isLocal = data.Miner == Player.LocalIdentity;
		bool isServer = NetworkServer.active;

		if (data.Item != null && data.Amount > 0 && (isServer || isLocal))
		{
			bool hasMinedStat = data.Item.Stats.TryGet("MinedStat", out PropertyValue minedStat);

			if (isLocal && hasMinedStat)
			{
				UpdateLocalAchievements(minedStat, data.Amount);
			}

			if (isServer)
			{
				// Stats
				var miner = data.Miner.GetGameObject();
				RuntimeAssetCache<CommonStats>.Instance.OreMined.Increment(miner, data.Amount);
				RuntimeAssetCache<CommonStats>.Instance.OreMined.IncrementTrainStat(miner, data.Amount);
				if (hasMinedStat && minedStat.Storage.ObjectValue.TryCast(out PlayerStatDefinition minedStatDefinition))
				{
					minedStatDefinition.Increment(miner, data.Amount);
					minedStatDefinition.IncrementTrainStat(miner, data.Amount);
				}

				// Complete achievements
				if (data.Item.Stats.TryGet("MiningAchievement", out PropertyValue miningAchievement))
				{
					new Achievement(miningAchievement.String, 0).SetCompletedForAll();
				}
			}
		}
	}

	public static void UpdateLocalAchievements(PropertyValue minedStat, int minedAmount)
	{
		var CommonStats = RuntimeAssetCache<CommonStats>.Instance;
		if (minedStat.Storage.ObjectValue == CommonStats.CoalMined)
		{
			int currentValue = Achievements.CoalMined.Increment(minedAmount);
			// Ensure accumulated achievements are checked if new player joined the server
			Achievements.MineCoal50.AutoProgress(currentValue - minedAmount, currentValue, 50, 15);
			Achievements.MineCoal200.AutoProgress(currentValue - minedAmount, currentValue, 200, 60);
		}

		if (minedStat.Storage.ObjectValue == CommonStats.TechMined)
		{
			Achievements.MineTech.SetCompleted();
		}
	}
}

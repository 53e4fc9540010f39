/*
 * Registers the game's achievements and Steam integer stats as static fields and keeps a lookup
 * from Steam id to Achievement, used by string-based calls and network messages. Each achievement
 * initializer calls Register, which adds to the dictionary, so the dictionary is declared first:
 * static initializers run in textual order. The string helpers do nothing for unknown ids, and
 * ResetAll clears both Steam stats and Discord achievements.
 */
#pragma warning disable 618
using System.Collections.Generic;
using UnityEngine;
#pragma warning restore 618

public static class Achievements
{
	/// <summary>
	/// Must stay above the Register calls or it would still be null when they run; the 32 is only
	/// the starting capacity and the dictionary grows past it.
	/// </summary>
	static readonly Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>(32);
	/// <summary>
	/// Read-only view for callers such as AchievementSwitch and the network handler.
	/// </summary>
	public static DictionaryReader<string, Achievement> Lookup => m_achievements;
	
	public static readonly Achievement ClaimDrillship = Register("CLAIM_DRILLSHIP", 563680546291449856);
	public static readonly Achievement Zalrotec = Register("ZALROTEC", 563680545922613269);
	public static readonly Achievement Silence1 = Register("SILENCE_1", 563680612599332867);
	public static readonly Achievement Silence2 = Register("SILENCE_2", 563680613123751936);
	public static readonly Achievement Silence3 = Register("SILENCE_3", 563680612959911937);
	public static readonly Achievement Segments2 = Register("SEGMENTS_2", 563680579933962240);
	public static readonly Achievement Segments4 = Register("SEGMENTS_4", 563680546320941091);
	public static readonly Achievement KillCogs10 = Register("KILL_COGS_10", 563680579552280603);
	public static readonly Achievement KillCogs100 = Register("KILL_COGS_100", 563680579682566172);
	public static readonly Achievement MineTech = Register("MINE_TECH", 563680612716904451);
	/// <summary>
	/// The number in the field name differs from the one in its Steam id; string lookups must use
	/// the id.
	/// </summary>
	public static readonly Achievement MineCoal50 = Register("MINE_COAL_100", 563680545897185281);
	public static readonly Achievement MineCoal200 = Register("MINE_COAL_1000", 563680579866984458);
	public static readonly Achievement ControlStationsRunning5 = Register("CONTROL_STATIONS_RUNNING_5", 563680579711926303);
	public static readonly Achievement ExtraProtection = Register("EXTRA_PROTECTION", 563680613043929088);
	public static readonly Achievement DontDisturb = Register("DONT_DISTURB", 563680546304032778);
	public static readonly Achievement WinNoTutorial = Register("WIN_NO_TUTORIAL", 572750076196290563);
	public static readonly Achievement WinFast = Register("WIN_FAST", 572750291754024960);
	public static readonly Achievement SinglePowerPlant = Register("SINGLE_POWER_PLANT", 572750292358135808);
	public static readonly Achievement SingleCargoModule = Register("SINGLE_CARGO_MODULE", 572750292471250947);
	public static readonly Achievement FridgeSurvivor = Register("FRIDGE_SURVIVOR", 0);
	public static readonly Achievement HelperDroneKill = Register("HELPER_DRONE_KILL", 0);
	public static readonly Achievement LargeDroneLavaKill = Register("LARGE_DRONE_LAVA_KILL", 0);
	public static readonly Achievement LargeDroneMeleeKill = Register("LARGE_DRONE_MELEE_KILL", 0);
	public static readonly Achievement SmallCogCollectible = Register("SMALL_COG_COLLECTIBLE", 0);
	public static readonly Achievement FirstCoffee = Register("FIRST_COFFEE", 0);
	public static readonly Achievement CoffeeTime = Register("COFFEE_TIME", 0);
	public static readonly Achievement CriticalTankKill = Register("CRITICAL_TANK_KILL", 0);
	public static readonly Achievement AllTeslaTargetsHit = Register("ALL_TESLA_TARGETS_HIT", 0);
	public static readonly Achievement EnemyMiningDroneKill = Register("ENEMY_MINING_DRONE_KILL", 0);
	public static readonly Achievement SupportDronesDeployed = Register("SUPPORT_DRONES_DEPLOYED", 0);
	public static readonly Achievement CloseCall = Register("CLOSE_CALL", 0);
	public static readonly Achievement PaintjobApplied = Register("PAINTJOB_APPLIED", 0);
	public static readonly Achievement ResurrectPlayers = Register("RESURRECT_PLAYERS", 0);
	public static readonly Achievement ScareCogs = Register("SCARE_COGS", 0);
	public static readonly Achievement CollectRecords = Register("COLLECT_RECORDS", 0);
	public static readonly Achievement DrillshipDownload = Register("DRILLSHIP_DOWNLOAD", 0);
	public static readonly Achievement DestoryStructures = Register("DESTROY_STRUCTURES", 0);
	//Spider Boss
	public static readonly Achievement SpiderKill = Register("SPIDER_KILL", 0);
	public static readonly Achievement SpiderRave = Register("SPIDER_RAVE", 0);
	public static readonly Achievement SpiderPeriscopeShot = Register("SPIDER_PERISCOP_SHOT", 0);

	#pragma warning disable 105
	/// <summary>
	/// Integer stats registered with SteamStats by name, separate from the achievement lookup.
	/// </summary>
	public static readonly SteamStatInt CoalMined = SteamStats.RegisterInt("COAL_MINED");
	public static readonly SteamStatInt RecordsCollected = SteamStats.RegisterInt("RECORDS_COLLECTED");
	public static readonly SteamStatInt CogsKilled = SteamStats.RegisterInt("COGS_KILLED");
    public static readonly SteamStatInt PlayersResurrected = SteamStats.RegisterInt("PLAYERS_RESURRECTED");
	public static readonly SteamStatInt CogsScared = SteamStats.RegisterInt("COGS_SCARED");
	public static readonly SteamStatInt StructuresDestroyed = SteamStats.RegisterInt("STRUCTURES_DESTROYED");
	
	/// <summary>
	/// Target counts for the matching achievements.
	/// </summary>
	public static readonly int SupportDronesDeployedAmount = 3;
	public static readonly int ScareCogsAmount = 10;
	public static readonly int DestroyStructuresAmount = 3;
	#pragma warning restore 105
	
	[RuntimeInitializeOnLoadMethod]
	static void Init()
	{
	}

	public static Achievement Register(string steamId, long discordId)
	{
		var achievement = new Achievement(steamId, discordId);
		// Add throws on a repeated id, which would fail the type's static initialization, so each
		// Steam id must be unique.
		m_achievements.Add(steamId, achievement);
		return achievement;
	}

	/// <summary>
	/// An unknown id is ignored without an error.
	/// </summary>
	public static void SetCompleted(string steamId)
	{
		if (m_achievements.TryGetValue(steamId, out var achievement))
		{
			achievement.SetCompleted();
		}
	}

	public static void IndicateProgress(string steamId, int currentProgress, int maxProgress)
	{
		if (m_achievements.TryGetValue(steamId, out var achievement))
		{
			achievement.IndicateProgress(currentProgress, maxProgress);
		}
	}

	public static void AutoProgress(string steamId, int oldValue, int newValue, int maxValue, int notificationDelta)
	{
		if (m_achievements.TryGetValue(steamId, out var achievement))
		{
			achievement.AutoProgress(oldValue, newValue, maxValue, notificationDelta);
		}
	}

	public static void ResetAll()
	{
		SteamStats.ResetAll(true);
		DiscordAPI.ResetAchievements();
	}
}

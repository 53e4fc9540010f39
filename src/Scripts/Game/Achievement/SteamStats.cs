/*
 * Keeps the local player's int stats and achievements in memory, with starting values read once
 * from the JSON file when the class is first used. RegisterInt gives each stat its stored value. A
 * SteamStatInt's setter calls SetInt, which forwards the value to Steam only while it runs.
 * StoreStats writes the registered stats and the achievement set back to the file, then asks Steam
 * to store them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

/// <summary>
/// The local player's stats and achievements. They are counted offline too: the values are kept here and StoreStats
/// writes them to stats.json in the persistent data folder (read back at start); with Steam running they go to Steam as well.
/// </summary>
public static class SteamStats
{
	public static readonly string Path = System.IO.Path.Combine(Application.persistentDataPath, "stats.json");

	private static readonly Dictionary<string, SteamStatInt> m_ints = new Dictionary<string, SteamStatInt>();
	private static readonly HashSet<string> m_achievements = new HashSet<string>();
	/// <summary>
	/// These are the values read from the file, waiting for RegisterInt. A name that is never
	/// registered is not written back by StoreStats.
	/// </summary>
	private static readonly Dictionary<string, int> m_storedInts = new Dictionary<string, int>();

	[Serializable]
	private class StoredStats
	{
		public string[] Achievements;
		public string[] IntNames;
		public int[] IntValues;
	}

	static SteamStats()
	{
		try
		{
			if (File.Exists(Path))
			{
				var stored = JsonUtility.FromJson<StoredStats>(File.ReadAllText(Path));
				m_achievements.UnionWith(stored.Achievements ?? EmptyArray<string>.Value);
				// Names are paired with values only up to the shorter array, so 3 names and 2
				// values load two stats.
				for (int i = 0; i < Math.Min(stored.IntNames?.Length ?? 0, stored.IntValues?.Length ?? 0); i++)
					m_storedInts[stored.IntNames[i]] = stored.IntValues[i];
			}
		}
		catch (Exception e)
		{
			Debug.LogException(new InvalidOperationException("Error loading stats, starting from zero", e));
		}
	}

	public static SteamStatInt RegisterInt(string name)
	{
		var stat = new SteamStatInt(name, m_storedInts.TryGetValue(name, out int value) ? value : 0);
		// Add throws when the name is already registered.
		m_ints.Add(name, stat);
		return stat;
	}

	/// <summary>
	/// This only forwards to Steam; the value itself lives in the SteamStatInt that calls this.
	/// </summary>
	internal static void SetInt(string name, int value)
	{
		if (Steam.IsInitialized)
			SteamUserStats.SetStat(name, value);
	}

	public static void SetAchievement(string id)
	{
		m_achievements.Add(id);
		if (Steam.IsInitialized)
			SteamUserStats.SetAchievement(id);
	}

	public static void ClearAchievement(string id)
	{
		m_achievements.Remove(id);
		if (Steam.IsInitialized)
			SteamUserStats.ClearAchievement(id);
	}

	public static void IndicateProgress(string id, int currentProgress, int maxProgress)
	{
		if (Steam.IsInitialized)
			SteamUserStats.IndicateAchievementProgress(id, (uint)currentProgress, (uint)maxProgress);
	}

	public static bool TryGetAchievement(string id, out bool isCompleted)
	{
		// While Steam runs, its answer is used instead of the local set.
		if (Steam.IsInitialized)
			return SteamUserStats.GetAchievement(id, out isCompleted);

		isCompleted = m_achievements.Contains(id);
		return true;
	}

	/// <summary>
	/// Stores the stats and achievements (the local file, and Steam when it runs)
	/// </summary>
	public static void StoreStats()
	{
		try
		{
			var stored = new StoredStats
			{
				Achievements = m_achievements.ToArray(),
				IntNames = m_ints.Keys.ToArray(),
				IntValues = m_ints.Values.Select(s => s.Value).ToArray(),
			};
			File.WriteAllText(Path, JsonUtility.ToJson(stored, true));
		}
		catch (Exception e)
		{
			Debug.LogException(new InvalidOperationException("Error storing stats", e));
		}
		// A failed file write is logged above, and the Steam store still runs.
		if (Steam.IsInitialized)
			SteamUserStats.StoreStats();
	}

	public static void ResetAll(bool achievementsToo)
	{
		// Each setter also sends the zero to Steam; StoreStats below then writes the zeros to the
		// file.
		foreach (var stat in m_ints.Values)
			stat.Value = 0;
		if (achievementsToo)
			m_achievements.Clear();
		if (Steam.IsInitialized)
			SteamUserStats.ResetAllStats(achievementsToo);
		StoreStats();
	}
}

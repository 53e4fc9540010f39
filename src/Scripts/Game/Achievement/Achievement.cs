/*
 * Wraps one achievement by its Steam id and Discord id, writing completion, reset and progress to
 * both services, while reads come from Discord only when Steam is not initialized.
 */
using System;

public class Achievement
{
	public readonly string SteamId;
	public readonly long DiscordId;
	
	public bool IsValid => TryGetValue(out _);
	public bool IsCompleted => TryGetValue(out bool isCompleted) && isCompleted;
	
	public Achievement(string steamId, long discordId)
	{
		SteamId = steamId;
		DiscordId = discordId;
	}
	
	public void SetCompleted()
	{
		SteamStats.SetAchievement(SteamId);
		DiscordAPI.SetAchievement(DiscordId, 100);
	}

	public void Reset()
	{
		SteamStats.ClearAchievement(SteamId);
		DiscordAPI.SetAchievement(DiscordId, 0);
	}

	public void IndicateProgress(int currentProgress, int maxProgress)
	{
		SteamStats.IndicateProgress(SteamId, currentProgress, maxProgress);
		// Discord gets a percentage capped at 99 until the target is met, e.g. 3 of 10 gives 30;
		// when current reaches max the result is 100 with no division, so max 0 is safe.
		DiscordAPI.SetAchievement(DiscordId, currentProgress >= maxProgress ? 100 : Math.Min(99, currentProgress * 100 / maxProgress));
	}

	public void AutoProgress(int oldValue, int newValue, int maxValue, int notificationDelta = 1)
	{
		if (newValue >= maxValue)
		{
			SetCompleted();
			
			// Steam stats are stored only on the call that crosses the target, not on later calls
			// that are already past it.
			if(oldValue < maxValue)
				SteamStats.StoreStats();
		}
		else if(MathUtil.CrossedThresholdRepeat(oldValue, newValue, notificationDelta))
		{
			IndicateProgress(newValue, maxValue);
		}
	}

	public bool TryGetValue(out bool isCompleted)
	{
		if(Steam.IsInitialized == false)
			return DiscordAPI.GetAchievement(DiscordId, out isCompleted);
		
		return SteamStats.TryGetAchievement(SteamId, out isCompleted);
	}
}

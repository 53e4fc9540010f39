/*
 * Owns the single Discord SDK instance. Init creates it, routes SDK logging to Unity's log, and
 * subscribes to application update and destroy callbacks. Each update runs the SDK callbacks, and
 * an exception there disposes the instance. Achievement calls go through only when an instance
 * exists and Init asked to require Discord; otherwise writes are skipped and reads report failure.
 */
using System;
using Discord;
using UnityEngine;


public static class DiscordAPI
{
    public const long ClientId = 0;
    
    public static Discord.Discord Instance { get; private set; }
    public static bool IsRequired { get; private set; }

    public static bool IsInitialized => Instance != null;

    public static void Init(bool requireDiscord)
    {
        try
        {
            IsRequired = requireDiscord;
            // When Discord is not required, the NoRequireDiscord flag is passed.
            var flags = requireDiscord ? CreateFlags.Default : CreateFlags.NoRequireDiscord;
            Instance = new Discord.Discord(ClientId, (ulong) flags);
            // Debug builds forward SDK messages from Debug level up, other builds only from Warn.
            Instance.SetLogHook(Debug.isDebugBuild ? LogLevel.Debug : LogLevel.Warn, OnLog);

            Debug.Log("Discord initialized: " + flags);
            
            ApplicationCallbacks.Updated += OnUpdate;
            ApplicationCallbacks.Destroyed += OnDestroy;
        }
        catch (DllNotFoundException e)
        {
            // A missing native library or an SDK result error is logged and leaves Instance null,
            // so IsInitialized stays false; other exception types are not caught here.
            Debug.Log("Discord found: " + e.Message);
        }
        catch (ResultException e)
        {
            Debug.Log("Discord not initialized: " + e.Result);
        }
    }

    static void OnUpdate()
    {
        try
        {
            Instance.RunCallbacks();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // Any callback failure tears the instance down, so later updates stop calling into it.
            OnDestroy();
        }
    }

    static void OnDestroy()
    {
        var dispose = Instance;
        // Cleared before Dispose so IsInitialized and every achievement method skip the instance
        // from this point on.
        Instance = null;
        ApplicationCallbacks.Updated -= OnUpdate;
        ApplicationCallbacks.Destroyed -= OnDestroy;
        dispose.Dispose();
        
        Debug.Log("Discord.Dispose");
    }

    public static void ResetAchievements()
    {
        if (Instance != null && IsRequired)
        {
            var manager = Instance.GetAchievementManager();
            // Sets each of the user's achievements to 0; results arrive later through the
            // callbacks and are only logged.
            int count = manager.CountUserAchievements();

            for (int i = 0; i < count; i++)
            {
                var achievement = manager.GetUserAchievementAt(i);
                
                // The achievement is declared inside the loop, so each callback logs its own id.
                manager.SetUserAchievement(achievement.AchievementId, 0, r =>
                {
                    Debug.Log($"Set achievement {achievement.AchievementId} to 0: {r}");
                });
            }
        }
    }

    public static void SetAchievement(long achievementId, long percentComplete)
    {
        if (Instance != null && IsRequired)
        {
            Instance.GetAchievementManager().SetUserAchievement(achievementId, percentComplete, r =>
            {
                Debug.Log($"Set achievement {achievementId} to {percentComplete}: {r}");
            });
        }
    }

    public static bool GetAchievement(long achievementId, out bool isCompleted)
    {
        if (Instance != null && IsRequired)
        {
            try
            {
                var achievement = Instance.GetAchievementManager().GetUserAchievement(achievementId);
                // Counts as completed only at 100 percent or more.
                isCompleted = achievement.PercentComplete >= 100;
                return true;
            }
            catch
            {
                // failure to get achievement state - fallback to default
                // e.g. initial game startup before achievement is fetched
            }
        }

        // Returning false lets Achievement.IsValid report the state as unknown.
        isCompleted = false;
        return false;
    }

    static void OnLog(LogLevel level, string message)
    {
        string type = GetLogType(level);
        Debug.Log("DISCORD " + type + ": " + message);
    }

    static string GetLogType(LogLevel level)
    {
        switch (level)
        {
            case LogLevel.Debug: return "Debug";
            case LogLevel.Info: return "Info";
            case LogLevel.Warn: return "Warn";
            case LogLevel.Error: return "Error";
        }

        // Levels not matched above are reported as Info.
        return "Info";
    }
}

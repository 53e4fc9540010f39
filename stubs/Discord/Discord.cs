// Stand-in for the Discord Game SDK (namespace Discord): Discord is not running, so creating the SDK fails with a
// ResultException (NotRunning), as the real SDK does when the Discord client is absent.
using System;

namespace Discord
{
    public enum Result { NotRunning = 27 }

    public enum CreateFlags { Default = 0, NoRequireDiscord = 1 }

    public enum LogLevel { Error = 1, Warn, Info, Debug }

    public class ResultException : Exception
    {
        public readonly Result Result;

        public ResultException(Result result) : base(result.ToString()) { Result = result; }
    }

    public struct UserAchievement
    {
        public long AchievementId;
        public byte PercentComplete;
    }

    public class Discord : IDisposable
    {
        public delegate void SetLogHookHandler(LogLevel level, string message);

        public Discord(long clientId, ulong flags) => throw new ResultException(Result.NotRunning);

        public void SetLogHook(LogLevel minLevel, SetLogHookHandler callback) { }

        public void RunCallbacks() { }

        public AchievementManager GetAchievementManager() => new AchievementManager();

        public void Dispose() { }
    }

    public class AchievementManager
    {
        public delegate void SetUserAchievementHandler(Result result);

        public int CountUserAchievements() => 0;

        public UserAchievement GetUserAchievementAt(int index) => throw new ResultException(Result.NotRunning);

        public UserAchievement GetUserAchievement(long achievementId) => throw new ResultException(Result.NotRunning);

        public void SetUserAchievement(long achievementId, long percentComplete, SetUserAchievementHandler callback) => callback(Result.NotRunning);
    }
}

// Stand-in for Steamworks.NET (Steamworks): SteamAPI start-up, the app's build and branch, and the user's stats and
// achievements. Steam is not running: Init fails, there is no build or branch, and stats are neither read nor stored.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => false;
        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static class SteamApps
    {
        public static int GetAppBuildId() => 0;
        public static bool GetCurrentBetaName(out string pchName, int cchNameBufferSize)
        {
            pchName = string.Empty;
            return false;
        }
    }

    public static class SteamUserStats
    {
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }
        public static bool SetAchievement(string pchName) => false;
        public static bool ClearAchievement(string pchName) => false;
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress) => false;
        public static bool SetStat(string pchName, int nData) => false;
        public static bool StoreStats() => false;
        public static bool ResetAllStats(bool bAchievementsToo) => false;
    }
}

// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): the SDK object, its settings and its event calls;
// events are accepted and dropped, nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Start = 1, Complete = 2, Fail = 3 }

    public enum GAErrorSeverity { Debug = 1, Info = 2, Warning = 3, Error = 4, Critical = 5 }

    public class GameAnalytics : MonoBehaviour
    {
        private static Setup.Settings m_settings;

        // Loaded from Resources like the SDK does (the game's own resource loader answers it); empty settings if none is found.
        public static Setup.Settings SettingsGA => m_settings ??= Resources.Load<Setup.Settings>("GameAnalytics/Settings")
            ?? ScriptableObject.CreateInstance<Setup.Settings>();

        public static bool IsActive { get; private set; }

        public static readonly Dictionary<string, object> TmpCustomFields = new Dictionary<string, object>();

        public static void Initialize() => IsActive = true;

        public static void SetCustomId(string customId) { }

        public static void SetCustomDimension01(string dimension) { }

        public static void SetCustomDimension02(string dimension) { }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, int score) { }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, int score,
            IDictionary<string, object> fields, bool mergeFields) { }
    }
}

namespace GameAnalyticsSDK.Setup
{
    public class Settings : ScriptableObject
    {
        public List<string> Build = new List<string>();
    }
}

namespace GameAnalyticsSDK.Events
{
    public static class GA_Setup
    {
        public static void SetInfoLog(bool enabled) { }
    }

    public static class GA_Error
    {
        public static void NewEvent(GAErrorSeverity severity, string message, IDictionary<string, object> fields, bool mergeFields) { }
    }
}

/*
 * Forwards error-level Unity log messages to analytics while the component is enabled, by hooking
 * Application.logMessageReceived. HandleLog filters each message, puts it on one line, truncates
 * it and counts it against a static cap shared by all instances. SubmitError maps the log type to
 * a severity, then sends both a GA_Error event and a custom "Errors" record that carries mod
 * information.
 */
using UnityEngine;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using GameAnalyticsSDK.Wrapper;

public class GameAnalyticsErrors : MonoBehaviour
{
    public static int MaxErrorCount = 32;

    /// <summary>
    /// Counts submitted messages for the whole process; nothing in this class resets it, so once
    /// MaxErrorCount is reached no further errors are sent.
    /// </summary>
    private static int _errorCount = 0;

    private void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    public static void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (GameAnalytics.IsActive && Options.Instance.Analytics)
        {
            if (_errorCount >= MaxErrorCount)
            {
                return;
            }

            // Only Error, Assert and Exception pass this check, so Log and Warning messages are
            // never counted or sent.
            if (type != LogType.Log && type != LogType.Warning)
            {
                if (stackTrace == null)
                    stackTrace = string.Empty;

                _errorCount++;

                // Double quotes become single quotes and line breaks become spaces, which keeps
                // the message and the stack trace on one line.
                var log = logString.Replace('"', '\'').Replace('\n', ' ').Replace('\r', ' ');
                var logStackTrace = stackTrace.Replace('"', '\'').Replace('\n', ' ').Replace('\r', ' ');
                var message = log + " " + logStackTrace;

                // For example, a combined message of 10000 characters is cut to its first 8191.
                if (message.Length > 8192)
                {
                    message = message.Substring(0, 8191);
                }

                SubmitError(message, type);
            }
        }
    }

    private static void SubmitError(string message, LogType type)
    {
        var severity = GAErrorSeverity.Info;
        switch (type)
        {
            case LogType.Exception:
                severity = GAErrorSeverity.Critical;
                break;
            case LogType.Error:
                severity = GAErrorSeverity.Error;
                break;
            case LogType.Warning:
                severity = GAErrorSeverity.Warning;
                break;
            case LogType.Assert:
                severity = GAErrorSeverity.Info;
                break;
            case LogType.Log:
                severity = GAErrorSeverity.Debug;
                break;
        }

        GA_Error.NewEvent(severity, message, null, false);

        using (GameAnalytics.TmpCustomFields.Temporary())
        {
            // The custom record adds the number of active mods and whether community or
            // multiplayer mods are present, next to the same severity and message as the GA_Error
            // event.
            GameAnalytics.TmpCustomFields.Add("AmountOfMods", ModManager.ActiveMods.Count);
            GameAnalytics.TmpCustomFields.Add("HasCommunityMods", ModManager.HasCommunityMods);
            GameAnalytics.TmpCustomFields.Add("HasMultiplayerMods", ModManager.HasMultiplayerMods);
            GameAnalyticsEventData data = new GameAnalyticsEventData
            {
                custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields),
                severity = severity.ToString(),
                message = message,
                event_id = "Errors"
            };
            GameAnalyticsSender.AddData(ref data);
        }
    }
}

// Stand-in for the Unity engine (UnityEngine.Debug, LogType, UnityEngine.Assertions): log messages go to the console
// (stdout, warnings and errors marked) and to Application.logMessageReceived; debug drawing draws nothing.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        private static readonly object s_Lock = new object();

        /// <summary>
        /// Fixed at false here, unlike Unity, which gives true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => false;

        internal static void Write(LogType type, string message, string stackTrace)
        {
            lock (s_Lock)
            {
                var prefix = type switch { LogType.Log => "", LogType.Warning => "Warning: ", LogType.Exception => "Exception: ", _ => "Error: " };
                System.Console.Out.WriteLine(prefix + message);
                if (type == LogType.Exception && stackTrace.Length > 0) System.Console.Out.WriteLine(stackTrace);
                System.Console.Out.Flush();
            }
            Application.RaiseLog(message, stackTrace, type);
        }

        private static string Text(object message) => message == null ? "Null" : message.ToString();
        private static string Trace() => new StackTrace(2, false).ToString();

        public static void Log(object message) => Write(LogType.Log, Text(message), "");
        public static void Log(object message, Object context) => Write(LogType.Log, Text(message), "");
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message), "");
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogError(object message) => Write(LogType.Error, Text(message), Trace());
        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message), Trace());
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), Trace());
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), Trace());
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true) { }
    }
}

namespace UnityEngine.Assertions
{
    // Unity's assertions are compiled only with UNITY_ASSERTIONS (editor and development builds), which the game's build does not define.
    public static class Assert
    {
        /// <summary>
        /// The body is empty, so even with UNITY_ASSERTIONS defined a null value passes silently
        /// here, unlike Unity, which reports a failed assertion.
        /// </summary>
        [Conditional("UNITY_ASSERTIONS")]
        public static void IsNotNull(object value, string message = null) { }
    }
}

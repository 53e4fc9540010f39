// Stand-in for the Unity engine (UnityEngine.Time): the clock of the frame loop, advanced by fixed 1/60 s frames so that
// runs are repeatable (real time included); FixedUpdate steps of fixedDeltaTime as Unity schedules them.
namespace UnityEngine
{
    public static class Time
    {
        internal const double kFrame = 1.0 / 60.0;
        private static double s_Time, s_UnscaledTime, s_FixedTime, s_DeltaTime, s_UnscaledDeltaTime;
        private static bool s_InFixedStep;

        public static float time => (float)timeAsDouble;
        public static double timeAsDouble => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : (float)s_DeltaTime;
        /// <summary>
        /// It is not smoothed here: it is just the current frame's scaled delta, where Unity gives
        /// a smoothed average of recent deltaTime values.
        /// </summary>
        public static float smoothDeltaTime => (float)s_DeltaTime;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float unscaledDeltaTime => (float)s_UnscaledDeltaTime;
        public static double fixedTimeAsDouble => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_UnscaledTime;
        public static double realtimeSinceStartupAsDouble => s_UnscaledTime;

        internal static void BeginFrame()
        {
            frameCount++;
            s_UnscaledDeltaTime = kFrame;
            s_UnscaledTime += kFrame;
            s_DeltaTime = kFrame * timeScale;
            s_Time += s_DeltaTime;
        }

        internal static bool BeginFixedStep()
        {
            if (fixedDeltaTime <= 0 || s_FixedTime + fixedDeltaTime > s_Time + 1e-9) return false;
            s_FixedTime += fixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() => s_InFixedStep = false;
    }
}

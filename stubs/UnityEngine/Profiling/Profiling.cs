// Stand-in for Unity.Profiling and UnityEngine.Profiling: markers and recorders hold their names; nothing is measured.
namespace Unity.Profiling
{
    public struct ProfilerCategory
    {
        public string Name { get; }
        public ProfilerCategory(string categoryName) { Name = categoryName; }
        public static ProfilerCategory Render => new ProfilerCategory("Render");
    }

    public struct ProfilerRecorder : System.IDisposable
    {
        public ProfilerCategory Category { get; private set; }
        public string StatName { get; private set; }

        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName) => new ProfilerRecorder { Category = category, StatName = statName };

        // No engine statistics exist here, so no recorder is valid.
        public bool Valid => false;
        public long LastValue => 0;
        public void Dispose() { }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
    }
}

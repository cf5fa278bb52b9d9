// Stand-in for the Unity engine: the profiler. There is no profiler to ask: memory figures come
// from the .NET runtime, graphics memory is 0, and recorders are never valid.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
    }
}

namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        readonly string m_Name;
        public ProfilerCategory(string name) { m_Name = name; }
        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
        public static ProfilerCategory Internal => new ProfilerCategory("Internal");
        public static ProfilerCategory Scripts => new ProfilerCategory("Scripts");
        public static ProfilerCategory Physics => new ProfilerCategory("Physics");
        public static ProfilerCategory Gui => new ProfilerCategory("GUI");
        public override string ToString() => m_Name ?? "";
    }

    public enum ProfilerRecorderOptions { None = 0, Default = 24 }

    public struct ProfilerRecorder : IDisposable
    {
        /// <summary>
        /// Every argument is ignored and an empty recorder comes back, so nothing is ever recorded.
        /// In Unity the recorder starts collecting the named stat at once.
        /// </summary>
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default) =>
            new ProfilerRecorder();

        public bool Valid => false;
        public long LastValue => 0;
        public void Dispose() { }
    }
}

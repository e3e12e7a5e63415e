// Stand-in for the Unity engine (headless): Unity.Profiling's ProfilerRecorder and ProfilerCategory.
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        public string Name { get; }
        ProfilerCategory(string name) { Name = name; }
        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
        public override string ToString() => Name;
    }

    /// <summary>
    /// Reads one engine counter. Headless only the memory counters measure anything (from the .NET
    /// runtime); a counter nothing measures (draw calls, triangles...) gives an invalid recorder.
    /// </summary>
    public struct ProfilerRecorder : IDisposable
    {
        Func<long> _read;

        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName)
            => new ProfilerRecorder { _read = Counter(category.Name, statName) };

        public bool Valid => _read != null;
        /// <summary>The counter's value now, or 0 for an invalid recorder.</summary>
        public long LastValue => _read != null ? _read() : 0;

        public void Dispose() => _read = null;

        static Func<long> Counter(string category, string stat)
        {
            if (category != "Memory") return null;
            switch (stat)
            {
                case "GC Used Memory": return () => GC.GetTotalMemory(false);
                case "GC Reserved Memory": return () => GC.GetGCMemoryInfo().HeapSizeBytes;
                case "Total Used Memory":
                case "System Used Memory": return () => Environment.WorkingSet;
                default: return null;
            }
        }
    }
}

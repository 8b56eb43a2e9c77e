using System.Collections.Concurrent;
using System.Threading;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The names of the live information counters, by category.
    /// </summary>
    public static class LiveInfoCategories
    {
        public const string Imaging = "Imaging";
        public const string Memory = "Memory";

        public static class ImagingCounters
        {
            public const string CziBytesRead = "CziBytesRead";
            public const string CziBytesWritten = "CziBytesWritten";
            public const string CreateBitmapSourceTicks = "CreateBitmapSourceTicks";
            public const string NumCreateBitmapSource = "NumCreateBitmapSource";
        }

        public static class MemoryCounters
        {
            public const string SwappedOutBytes = "SwappedOutBytes";
            public const string NumSwapOut = "NumSwapOut";
            public const string SwapOutTicks = "SwapOutTicks";
        }
    }

    /// <summary>
    /// A live counter of the process, shown by diagnostics views.
    /// </summary>
    public sealed class LiveInfoItem
    {
        private long rawValue;

        internal LiveInfoItem(string category, string name)
        {
            Category = category;
            Name = name;
        }

        public string Category { get; }

        public string Name { get; }

        public long RawValue
        {
            get => Interlocked.Read(ref rawValue);
            set => Interlocked.Exchange(ref rawValue, value);
        }

        public long Increment() => Interlocked.Increment(ref rawValue);

        public long IncrementBy(long value) => Interlocked.Add(ref rawValue, value);
    }

    /// <summary>
    /// The live counters of the process; one counter per category and name.
    /// </summary>
    public static class LiveInfoItems
    {
        private static readonly ConcurrentDictionary<string, LiveInfoItem> items = new ConcurrentDictionary<string, LiveInfoItem>();

        public static LiveInfoItem Open(string category, string name)
        {
            return items.GetOrAdd(category + "/" + name, _ => new LiveInfoItem(category, name));
        }
    }
}

namespace Zenlelio.Micro.Diagnostics.Logging
{
    /// <summary>
    /// The names of the loggers of the memory layer.
    /// </summary>
    public static class LoggerNames
    {
        public const string Memory = "Zenlelio.Micro.Memory";
    }
}

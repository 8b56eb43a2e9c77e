using System.Collections.Concurrent;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The latest timing of each measured step, by id: a text and the time in milliseconds. Each
    /// entry is also written to the trace log.
    /// </summary>
    public sealed class TimingLog
    {
        private static readonly Lazy<TimingLog> lazy = new Lazy<TimingLog>(() => new TimingLog());

        private readonly ConcurrentDictionary<string, TimingLogEntry> entries = new ConcurrentDictionary<string, TimingLogEntry>();

        private readonly Logger logger = new Logger(typeof(TimingLog));

        private TimingLog()
        {
        }

        public static TimingLog Instance => lazy.Value;

        /// <summary>Sets the entry of the id, replacing the one before.</summary>
        public void SetAt(string id, string info, double milliseconds)
        {
            var entry = new TimingLogEntry(id, info, milliseconds);
            this.entries[id] = entry;
            this.logger.Log(Microsoft.Extensions.Logging.LogLevel.Trace, default, entry, null, (e, _) => e.ToString());
        }

        /// <summary>The entry of the id, or null.</summary>
        public TimingLogEntry TryGet(string id)
        {
            return this.entries.TryGetValue(id, out var entry) ? entry : null;
        }
    }

    /// <summary>One timing of <see cref="TimingLog"/>.</summary>
    public sealed class TimingLogEntry
    {
        public TimingLogEntry(string id, string info, double milliseconds)
        {
            this.Id = id;
            this.Info = info;
            this.Milliseconds = milliseconds;
        }

        public string Id { get; }

        public string Info { get; }

        public double Milliseconds { get; }

        public override string ToString() => $"{this.Id}: {this.Info} ({this.Milliseconds:N1} ms)";
    }
}

/*
 * Collects timed profiling steps in memory and writes them out as a JSON array of trace events.
 * Step hands out a ProfilingStep that reads the writer's stopwatch when it is created. On Dispose
 * the step builds a TimingEntry and queues it, optionally echoing it to Trace. FlushToTempFile or
 * FlushTo later drains the queue and turns each entry into one JSON object, including derived
 * per-second rates.
 */
using calnera.eve.support;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace calnera.eveviewer.profiling
{
    class JsonProfilingWriter : IProfiler
    {
        /// <summary>
        /// When true, each finished step is also written to Trace as it is queued, besides being
        /// kept for the JSON output.
        /// </summary>
        public bool WithTraceMessages { get; set; }

        /// <summary>
        /// A thread-safe queue, so steps finished on different threads can be added concurrently;
        /// flushing empties it.
        /// </summary>
        private readonly ConcurrentQueue<TimingEntry> TimerEntries = new ConcurrentQueue<TimingEntry>();
        /// <summary>
        /// Started at construction, so every "ts" value is an offset from when this writer was
        /// created.
        /// </summary>
        private readonly Stopwatch Watch = Stopwatch.StartNew();

        public JsonProfilingWriter()
        {
            Trace.WriteLine("JsonProfiler active");
        }

        public IProfilingStep Step(string name)
        {
            return new ProfilingStep(this, name);
        }

        /// <summary>
        /// Returns the written path, or null without creating a file when nothing was recorded. The
        /// file name uses local time to the second.
        /// </summary>
        public string FlushToTempFile()
        {
            if (TimerEntries.IsEmpty)
            {
                Trace.WriteLine("JsonProfiler wrote no json file (no data recorded)");
                return null;
            }

            string path = Path.GetTempPath() + "TRACE_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".json";
            Stopwatch watch = Stopwatch.StartNew();
            using (StreamWriter writer = File.CreateText(path))
            {
                FlushTo(writer);
            }

            watch.Stop();
            Trace.WriteLine("JsonProfiler wrote " + path + " in " + watch.ElapsedMilliseconds + " ms");
            return path;
        }

        /// <summary>
        /// Dequeues while writing, so a later flush only sees steps finished since. The first flag
        /// puts commas only between objects; an empty queue gives "[]".
        /// </summary>
        public void FlushTo(StreamWriter writer)
        {
            writer.Write('[');

            bool first = true;
            while (TimerEntries.TryDequeue(out TimingEntry entry))
            {
                if (first)
                    first = false;
                else
                    writer.Write(',');
                WriteTimerJsonEntry(writer, entry);
            }

            writer.Write(']');
        }

        /// <summary>
        /// Writes one complete event object; the local iterator yields "key":value fragments that
        /// are joined with commas.
        /// </summary>
        private static void WriteTimerJsonEntry(StreamWriter writer, TimingEntry entry)
        {
            writer.Write(
                "{ "
                    + string.Join(",",
                        TimerEntryKeyValues())
                    + "}"
            );

            IEnumerable<string> TimerEntryKeyValues()
            {
                // pid is fixed at 1; tid is the thread that disposed the step, not necessarily the
                // one that created it.
                yield return LongField("pid", 1);
                yield return LongField("tid", entry.ThreadId);
                yield return StringField("name", entry.Name);
                yield return StringField("ph", "X"); // X == Complete
                // TimeSpan ticks are 100 ns, so dividing by 10 gives microseconds, e.g. 1.5 ms =
                // 15000 ticks gives 1500.
                yield return LongField("ts", entry.Started.Ticks / 10); // in us
                yield return LongField("dur", entry.Elapsed.Ticks / 10); // in us

                // Steps that never called SetArg have null Args and get no "args" key. All arg
                // values, including derived rates, are written as JSON strings.
                if (entry.Args != null)
                {
                    var args = entry.Args.Concat(CalcRates(entry.Args, entry.Elapsed));
                    string concatenatedArgNameValuePairs = string.Join(
                        ",",
                        args.Select(a => StringField(a.Item1, a.Item2)));
                    yield return Quote("args") + ": {" + concatenatedArgNameValuePairs + "}";
                }
            }
        }

        /// <summary>
        /// Derives a "&lt;name&gt;/s" rate for each "bytes" or "…Count" arg whose value parses as a
        /// long. Example: "bytes"="2048" over 0.5 s yields "bytes/s"="4096". Non-numeric values and
        /// durations of 1 µs or less yield nothing, which avoids dividing by zero.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> CalcRates(List<Tuple<string, string>> args, TimeSpan elapsed)
        {
            foreach (Tuple<string, string> arg in args)
            {
                if (arg.Item1 == "bytes" || arg.Item1.EndsWith("Count"))
                {
                    string rateName = arg.Item1 + "/s";

                    if (long.TryParse(arg.Item2, out long l))
                    {
                        double seconds = elapsed.TotalSeconds;
                        if (seconds > 0.000001)
                            yield return new Tuple<string, string>(rateName, (l / seconds).ToString());
                    }
                }
            }
        }

        private static string Quote(string s) => "\"" + s + "\"";
        private static string StringField(string name, string value) => Quote(Escape(name)) + ":" + Quote(Escape(value));

        /// <summary>
        /// Null becomes an empty string. Backslashes are doubled first, so the backslashes added
        /// for quotes are not doubled again.
        /// </summary>
        private static string Escape(string s) => (s ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");

        private static string LongField(string name, long value) => Quote(name) + ":" + value
            .ToString(CultureInfo.InvariantCulture);

        private void Add(TimingEntry entry)
        {
            TimerEntries.Enqueue(entry);

            if (WithTraceMessages)
            {
                string argsMessage = string.Empty;
                if (entry.Args != null)
                {
                    argsMessage = " (" + string.Join(", ",
                        entry.Args.Select(arg => arg.Item1 + "=" + arg.Item2))
                    + ")";
                }

                Trace.WriteLine(entry.Name + " done after " + entry.Elapsed.TotalMilliseconds + " ms" + argsMessage);
            }
        }

        class ProfilingStep : IProfilingStep
        {
            public JsonProfilingWriter Parent
            {
                get;
            }

            public string Name { get; }

            // Elapsed time of the parent's stopwatch when this step was created
            public TimeSpan Started { get; }

            // Names and Values, e.g. Input "files", Value "3"
            private List<Tuple<string, string>> Args = null;

            public ProfilingStep(JsonProfilingWriter parent, string name)
            {
                Started = parent.Watch.Elapsed;
                Name = name;
                Parent = parent;
            }

            public void Dispose()
            {
                // The duration is measured on the parent's watch from Started to disposal, and the
                // entry keeps this step's Args list itself.
                TimeSpan elapsed = Parent.Watch.Elapsed - Started;
                Parent.Add(new TimingEntry(Thread.CurrentThread.ManagedThreadId, Name, Started, elapsed, Args));
            }

            /// <summary>
            /// The list is created on first use. Setting a name again replaces its earlier value
            /// and moves it to the end.
            /// </summary>
            public void SetArg(string name, string value)
            {
                if (Args == null)
                    Args = new List<Tuple<string, string>>();

                Args.RemoveAll(c => c.Item1 == name);
                Args.Add(new Tuple<string, string>(name, value));
            }
        }

        readonly struct TimingEntry
        {
            public int ThreadId { get; }
            public string Name { get; }
            public TimeSpan Started { get; }
            public TimeSpan Elapsed { get; }

            // First is the argument's name, second is its value
            // Example: "objects", "3"
            public List<Tuple<string, string>> Args { get; }

            public TimingEntry(int threadId, string name, TimeSpan started, TimeSpan elapsed, List<Tuple<string, string>> args = null)
            {
                ThreadId = threadId;
                Name = name;
                Started = started;
                Elapsed = elapsed;
                Args = args;
            }
        }
    }
}

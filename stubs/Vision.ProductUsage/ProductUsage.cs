// Stand-in for the Vision.ProductUsage analytics library: the calls the program makes are
// accepted and nothing is recorded or sent anywhere.
using System;
using Newtonsoft.Json.Linq;

namespace Vision.ProductUsage
{
    /// <summary>Where finished usage entries go.</summary>
    public interface IProductUsageLog
    {
        void Log(UsageLogEntry entry);
    }

    /// <summary>The program's usage log: discards every entry.</summary>
    public class DefaultProductUsageLog : IProductUsageLog
    {
        public void Log(UsageLogEntry entry)
        {
        }
    }

    public enum ResultEventData
    {
        Success,
        Error,
        Canceled,
    }

    /// <summary>
    /// One usage event; its data is collected in memory and the entry is handed to its log when
    /// disposed.
    /// </summary>
    public class UsageLogEntry : IDisposable
    {
        private readonly IProductUsageLog m_log;
        private readonly JObject m_data = new JObject();
        private bool m_disposed;

        public UsageLogEntry(IProductUsageLog log)
        {
            m_log = log ?? new DefaultProductUsageLog();
            Time = DateTime.Now;
        }

        public DateTime Time { get; set; }
        public string ComponentId { get; set; }
        public string EventName { get; set; }
        public string EventSource { get; set; }

        public void AddData(object data)
        {
            if (data == null)
                return;
            m_data.Merge(JObject.FromObject(data));
        }

        public void AddResultState(ResultEventData result)
        {
            m_data["result"] = result.ToString();
        }

        public JObject GetEventDataAsJson()
        {
            return (JObject)m_data.DeepClone();
        }

        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            m_log.Log(this);
        }
    }

    /// <summary>Single usage events handed to a given log.</summary>
    public static class ProductUsageLogExtensions
    {
        public static void LogEvent(this IProductUsageLog log, DateTime time, object context, string componentId, string eventName, string source, object data)
        {
            using (UsageLogEntry entry = new UsageLogEntry(log) { Time = time, ComponentId = componentId, EventName = eventName, EventSource = source })
            {
                entry.AddData(data);
            }
        }
    }

    /// <summary>Static entry points for single usage events.</summary>
    public static class ProductUsage
    {
        public static IProductUsageLog Log { get; set; } = new DefaultProductUsageLog();

        public static void LogUseModule(string moduleId, string source)
        {
            using (UsageLogEntry entry = new UsageLogEntry(Log) { ComponentId = moduleId, EventName = "use_module", EventSource = source })
            {
            }
        }

        public static void LogEvent(string eventName, string componentId, string source)
        {
            using (UsageLogEntry entry = new UsageLogEntry(Log) { ComponentId = componentId, EventName = eventName, EventSource = source })
            {
            }
        }

        /// <summary>A file was opened (imported) into a document, by the reader named, between the two times.</summary>
        public static void LogFileOpen(object document, DateTime startTime, DateTime endTime, string extension, string reader)
        {
            LogEvent(startTime, document, "file", "file_open", reader, new { extension, seconds = (endTime - startTime).TotalSeconds });
        }

        public static void LogEvent(DateTime time, object context, string componentId, string eventName, string source, object data)
        {
            using (UsageLogEntry entry = new UsageLogEntry(Log) { Time = time, ComponentId = componentId, EventName = eventName, EventSource = source })
            {
                entry.AddData(data);
            }
        }
    }
}

/*
 * Records one pipeline step: wall time between Start and Stop from the injected TimeProvider, the
 * change in process-wide allocated bytes over the same span, the result and event data passed to
 * Finish, and read and write counters per source handed out through IReaderWriterMetricFactory.
 * ToJson turns all of this into one object and adds read and write totals and an "images" array
 * only when there is something to report.
 */
using System.Collections.Concurrent;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.runner;

internal class OperationMetric(TimeProvider timeProvider) : IOperationMetric, IReaderWriterMetricFactory
{
  public required string Id { get; init; }
  public required string Type { get; init; }
  public required string Name { get; init; }

  public TimeSpan Duration => m_duration;

  IReaderWriterMetric IReaderWriterMetricFactory.GetReaderWriterMetric(string source)
  {
    // There is one metric per source string, and repeated requests for the same source return the
    // same instance, so counts from several readers of one path add up.
    return m_metrics.GetOrAdd(source, a =>
    {
      return new ImageReaderWriterMetric
      {
        Source = a,
      };
    });
  }

  public void Start()
  {
    m_startTime = timeProvider.GetTimestamp();
    // The allocation count covers the whole application domain, so work on other threads during
    // the step is included.
    m_allocBytesBefore = TotalAllocatedBytes();
  }

  public void Stop()
  {
    // If Stop runs without Start, the start stamp is still -1 and the duration is reported as
    // zero.
    m_duration = m_startTime != -1
      ? timeProvider.GetElapsedTime(m_startTime)
      : TimeSpan.Zero;

    m_allocBytesAfter = TotalAllocatedBytes();
  }

  private static long TotalAllocatedBytes()
  {
    // Monitoring is switched on before each read, because the total comes from AppDomain
    // monitoring.
    AppDomain.MonitoringIsEnabled = true;
    return AppDomain.CurrentDomain.MonitoringTotalAllocatedMemorySize;
  }

  public void Finish(OperationResultSeverity result, JObject eventData)
  {
    m_result = result;
    m_eventData = eventData;
  }

  public JObject ToJson()
  {
    var obj = new JObject();
    obj["id"] = Id;
    obj["type"] = Type;
    obj["name"] = Name;
    obj["result"] = m_result.ToString();
    obj["duration"] = m_duration.ToString();
    // Without a Start and Stop pair both counters stay zero, so the difference is zero.
    obj["allocBytes"] = m_allocBytesAfter - m_allocBytesBefore;

    if (m_eventData is not null && m_eventData.Count > 0)
    {
      obj["eventData"] = m_eventData;
    }

    // Totals add the values of all sources; reads of 3 and 5 requests on two paths give a readReq
    // of 8.
    var readCount = m_metrics.Values.Sum(m => m.ReadCount);
    if (readCount > 0)
    {
      obj["readTime"] = TimeSpan.FromTicks(m_metrics.Values.Sum(m => m.ReadDuration.Ticks)).ToString();
      obj["readReq"] = readCount;
      obj["readBytes"] = m_metrics.Values.Sum(m => m.ReadBytes);
    }

    var writeCount = m_metrics.Values.Sum(m => m.WriteCount);
    if (writeCount > 0)
    {
      obj["writeTime"] = TimeSpan.FromTicks(m_metrics.Values.Sum(m => m.WriteDuration.Ticks));
      obj["writeReq"] = writeCount;
      obj["writeBytes"] = m_metrics.Values.Sum(m => m.WriteBytes);
    }

    if (m_metrics.Count > 0)
    {
      var array = new JArray();

      foreach (var metric in m_metrics.Values)
      {
        var item = new JObject();
        item["path"] = metric.Source;

        if (metric.ReadCount > 0)
        {
          item["readTime"] = metric.ReadDuration.ToString();
          item["readReq"] = metric.ReadCount;
          item["readBytes"] = metric.ReadBytes;
        }

        if (metric.WriteCount > 0)
        {
          item["writeTime"] = metric.WriteDuration.ToString();
          item["writeReq"] = metric.WriteCount;
          item["writeBytes"] = metric.WriteBytes;
        }

        array.Add(item);
      }

      obj["images"] = array;
    }

    return obj;
  }

  private readonly ConcurrentDictionary<string, ImageReaderWriterMetric> m_metrics = new();

  private long m_startTime = -1;
  private TimeSpan m_duration;

  private long m_allocBytesBefore;
  private long m_allocBytesAfter;

  private OperationResultSeverity? m_result;
  private JObject? m_eventData;
}

/*
 * Creates one OperationMetric per pipeline step, all sharing one TimeProvider, which is the system
 * clock when none is given. It keeps the steps in the order they were added and serializes them as
 * a total plus one entry per operation.
 */
using calnera.analysis.core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.runner;

public class PipelineMetric(TimeProvider? timeProvider = null) : IPipelineMetric
{
  public IOperationMetric AddOperation(OperationAdapter operationAdapter)
  {
    return AddOperation(operationAdapter.Identifier,
      operationAdapter.Name,
      operationAdapter.OperationDescriptor.Identifier);
  }

  public IOperationMetric AddOperation(string id, string name, string type)
  {
    var operationMetric = new OperationMetric(m_timeProvider)
    {
      Id = id,
      Name = name,
      Type = type,
    };
    m_operationMetrics.Add(operationMetric);
    return operationMetric;
  }

  public JObject ToJson()
  {
    var jObj = new JObject();
    // The total is the sum of the step durations, not the span from the first start to the last
    // stop; steps of 2 s and 3 s give 00:00:05 even if they overlapped.
    jObj["total"] = TimeSpan.FromTicks(m_operationMetrics.Sum(x => x.Duration.Ticks)).ToString();
    jObj["operations"] = new JArray(m_operationMetrics.Select(m => m.ToJson()));
    return jObj;
  }

  public string ToJsonString()
  {
    return ToJson().ToString(Formatting.None);
  }

  private readonly TimeProvider m_timeProvider = timeProvider ?? TimeProvider.System;
  private readonly List<OperationMetric> m_operationMetrics = [];
}

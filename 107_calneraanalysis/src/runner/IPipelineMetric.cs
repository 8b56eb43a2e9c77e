/*
 * AddOperation returns an IOperationMetric from an adapter, or from an id, a nullable name and a
 * type; the whole exports as JSON.
 */
using calnera.analysis.core;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.runner
{
    public interface IPipelineMetric
    {
        IOperationMetric AddOperation(OperationAdapter operationAdapter);
        IOperationMetric AddOperation(string id, string? name, string type);
        JObject ToJson();
        string ToJsonString();
    }
}

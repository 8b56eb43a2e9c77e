/*
 * Extends the reader-writer metric factory with Start, Stop, Finish taking a severity and JSON
 * event data, and ToJson.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.runner
{
    public interface IOperationMetric : IReaderWriterMetricFactory
    {
        void Start();
        void Stop();
        void Finish(OperationResultSeverity result, JObject eventData);
        JObject ToJson();
    }
}

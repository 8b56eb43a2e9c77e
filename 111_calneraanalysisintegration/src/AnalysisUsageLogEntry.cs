/*
 * Wraps two usage-log entries behind IUsageLogEntry. Data, JSON event data and the result state
 * (canceled, error or success) all go to the run-operation entry. The optional use-module entry is
 * touched only when the wrapper is disposed, so it is closed together with the run-operation
 * entry.
 */
namespace calnera.analysis.integration
{
    using Newtonsoft.Json.Linq;
    using Vision.ProductUsage;

    public sealed class AnalysisUsageLogEntry(
        UsageLogEntry runOperationUsageLogEntry,
        UsageLogEntry useModuleUsageLogEntry = null
    ) : IUsageLogEntry
    {
        private readonly UsageLogEntry runOperationUsageLogEntry = runOperationUsageLogEntry;
        /// <summary>
        /// May be null; only Dispose uses it, through the null-conditional call.
        /// </summary>
        private readonly UsageLogEntry useModuleUsageLogEntry = useModuleUsageLogEntry;

        public void AddData(object data)
        {
            runOperationUsageLogEntry.AddData(data);
        }

        public JObject GetEventDataAsJson()
        {
            return runOperationUsageLogEntry.GetEventDataAsJson();
        }

        public void Dispose()
        {
            // The run-operation entry is disposed first and the module entry second, so both close
            // through this single call.
            runOperationUsageLogEntry.Dispose();
            useModuleUsageLogEntry?.Dispose();
        }

        public void SetCanceled()
        {
            runOperationUsageLogEntry.AddResultState(ResultEventData.Canceled);
        }

        public void SetFailed()
        {
            runOperationUsageLogEntry.AddResultState(ResultEventData.Error);
        }

        public void SetFinished()
        {
            runOperationUsageLogEntry.AddResultState(ResultEventData.Success);
        }
    }
}

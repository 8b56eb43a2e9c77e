using Newtonsoft.Json.Linq;

using calnera.analysis.core;

namespace calnera.analysis
{
    /// <summary>
    /// Empty implementation of a usage log entry, can be used where no entry is desired but an entry is needed.
    /// </summary>
    public class NullUsageLogEntry : IUsageLogEntry
    {
        public void AddData(object data)
        {
        }

        public void SetCanceled()
        {
        }
        public void SetFailed()
        {
        }
        public void SetFinished()
        {
        }

        public void Dispose()
        {
        }

        public JObject GetEventDataAsJson()
        {
            return new JObject();
        }
    }
}

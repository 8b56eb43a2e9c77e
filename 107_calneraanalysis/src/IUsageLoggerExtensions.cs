/*
 * Adds an object to a usage log entry, wrapped under a settings property, and skips null values
 * entirely.
 */
using Newtonsoft.Json.Linq;

using calnera.analysis.core;

namespace calnera.analysis
{
    public static class IUsageLoggerExtensions
    {
        public static void AddSettings(this IUsageLogEntry usageLogEntry, object value)
        {
            if (value != null)
            {
                usageLogEntry.AddData(new { settings = value });
            }
        }
    }
}

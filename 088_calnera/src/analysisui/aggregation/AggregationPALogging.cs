using System.Linq;
using calnera.objectstore.features.aggregation.json;
using Vision.ProductUsage;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Product analytics of the aggregation: which kinds of aggregation columns a pipeline uses.
    /// </summary>
    internal static class AggregationPALogging
    {
        /// <summary>
        /// One entry per column type the settings use, with the number of such columns; nothing
        /// is logged without settings.
        /// </summary>
        internal static void LogFeaturesUsed(HcaSettings? hcaSettings, string componentId, string source, IProductUsageLog? log = null)
        {
            if (hcaSettings?.Columns == null)
                return;
            log ??= new DefaultProductUsageLog();
            foreach (var group in hcaSettings.Columns.GroupBy(column => column.Type))
            {
                using var entry = new UsageLogEntry(log)
                {
                    ComponentId = componentId,
                    EventName = "aggregation_column_" + group.Key,
                    EventSource = source
                };
                entry.AddData(new { count = group.Count() });
            }
        }
    }
}

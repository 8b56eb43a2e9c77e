using System.Linq;
using calnera.objectstore.aggregation;
using calnera.objectstore.features.aggregation.json;
using ExcelExport;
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

        /// <summary>
        /// One entry per export of the aggregation table: the level (wells or fields), the file
        /// format and how many columns were left out; the run by its identifier.
        /// </summary>
        internal static void LogExport(AggregationRun? run, WellPlateLevel? level, ExportFormatTypes? format, string[]? excludedColumns, IProductUsageLog? log = null)
        {
            log ??= new DefaultProductUsageLog();
            using var entry = new UsageLogEntry(log)
            {
                ComponentId = "analysisui.aggregation",
                EventName = "aggregation_export",
                EventSource = "aggregation_window"
            };
            entry.AddData(new { run = run?.Identifier, level = level?.ToString(), format = format?.ToString(), excludedColumns = excludedColumns?.Length ?? 0 });
        }
    }
}

/*
 * Writes product-usage events for the multi-run panel when it opens, when it closes and when a
 * multi-run starts. Every method takes an optional IProductUsageLog and falls back to a new
 * DefaultProductUsageLog, so callers may pass nothing while a test can inject its own log. Each
 * UsageLogEntry is held in a using declaration, so it is disposed at the end of its enclosing
 * scope. Opening the panel also reports which aggregation features are set in the pipeline that
 * the document's multi-run configuration points to.
 */
namespace calnera.analysisui.multiRunPanel
{
    using System;
    using System.Linq;
    using calnera.analysis.core;
    using calnera.analysisui.aggregation;
    using calnera.analysisui.documents;
    using calnera.objectstore.features.aggregation.json;
    using calnera.browser;
    using Vision.ProductUsage;

    internal static class MultiRunPALogging
    {
        /// <summary>
        /// Used as the ComponentId of the extra "action_run" event that a close toward the pipeline
        /// or toward home adds.
        /// </summary>
        private const string GoToPipeline = "GoToPipeline";
        private const string GoToHome = "GoToHome";

        # region product analytics

        /// <summary>
        /// A null reason, or any reason other than GoToPipeline or GoToHome, logs only
        /// "panel_close". The nested action entry is disposed when its if-block ends, which comes
        /// before panelCloseEntry is disposed at the end of the method.
        /// </summary>
        internal static void LogPanelClose(MultiRunCloseReason? closeReason, IProductUsageLog? log = null)
        {
            log ??= new DefaultProductUsageLog();
            using var panelCloseEntry = new UsageLogEntry(log)
            {
                ComponentId = MultiRunViewPanelDescriptor.MULTIRUNPANEL_ID,
                EventName = "panel_close",
                EventSource = "analysis_multiRun"
            };
            if (closeReason == MultiRunCloseReason.GoToPipeline)
            {
                using var entry = new UsageLogEntry(log)
                {
                    ComponentId = GoToPipeline,
                    EventName = "action_run",
                    EventSource = "analysis_multiRun"
                };
            }
            else if (closeReason == MultiRunCloseReason.GoToHome)
            {
                using var entry = new UsageLogEntry(log)
                {
                    ComponentId = GoToHome,
                    EventName = "action_run",
                    EventSource = "analysis_multiRun"
                };
            }
        }

        internal static void LogPanelOpen(Document? document, IProductUsageLog? log = null)
        {
            log ??= new DefaultProductUsageLog();
            using var entry = new UsageLogEntry(log)
            {
                ComponentId = MultiRunViewPanelDescriptor.MULTIRUNPANEL_ID,
                EventName = "panel_open",
                EventSource = "analysis_multiRun"
            };

            LogFeaturesUsed(document, log);
        }

        /// <summary>
        /// Logs one of two payload shapes. An edit carries both the old and the new selection, and
        /// a first run carries only the current one. Fractions are selected fields over all fields:
        /// 12 of 48 gives 0.25. A total of zero yields 0 instead of NaN or Infinity. The document
        /// path is sent only as a Base64 SHA-256 hash of its UTF-8 bytes, and a null path is hashed
        /// as the empty string.
        /// </summary>
        internal static void LogStartMultiRun(MultiRunConfig currentConfig, MultiRunConfig? oldConfig, int totalFieldCount, string? documentFilePath, IProductUsageLog? log = null)
        {
            log ??= new DefaultProductUsageLog();
            using var entry = new UsageLogEntry(log)
            {
                ComponentId = MultiRunViewPanelDescriptor.MULTIRUNPANEL_ID,
                EventName = "multiRun_executionStarted",
                EventSource = "analysis_multiRun"
            };
            if (oldConfig != null)
            {
                entry.AddData(new
                {
                    IsEdit = true,
                    CurrentFieldCount = currentConfig.SelectedImageSetIds.Length,
                    OldFieldCount = oldConfig.SelectedImageSetIds.Length,
                    CurrentFieldFraction = totalFieldCount == 0 ? 0 : (double)currentConfig.SelectedImageSetIds.Length / totalFieldCount,
                    OldFieldFraction = totalFieldCount == 0 ? 0 : (double)oldConfig.SelectedImageSetIds.Length / totalFieldCount,
                    TotalFieldCount = totalFieldCount,
                    DocumentHash = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(documentFilePath ?? string.Empty))),
                });
            }
            else
            {
                entry.AddData(new
                {
                    IsEdit = false,
                    FieldCount = currentConfig.SelectedImageSetIds.Length,
                    TotalFieldCount = totalFieldCount,
                    FieldFraction = totalFieldCount == 0 ? 0 : (double)currentConfig.SelectedImageSetIds.Length / totalFieldCount,
                    DocumentHash = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(documentFilePath ?? string.Empty)))
                });
            }
        }

        /// <summary>
        /// Picks the document pipeline whose PipelineId equals the one in the multi-run config. If
        /// the config, the pipeline list or a match is missing, nothing is logged. Otherwise it
        /// reads the HCA settings from the serialized pipeline and hands them to the shared
        /// aggregation logger under this panel's id.
        /// </summary>
        private static void LogFeaturesUsed(Document? document, IProductUsageLog? log = null)
        {
            var multiRunConfig = MultiRunConfig.GetMultiRunConfig(document);
            var pipelineDescriptor = DocumentPipelines.GetInstance(document)?.Pipelines
                    .FirstOrDefault(pd => pd.PipelineId == multiRunConfig?.PipelineId);
            if (pipelineDescriptor != null)
            {
                HcaSettings? hcaSettings = new PipelineXml().GetHcaSettings(pipelineDescriptor.SerializedPipeline);
                AggregationPALogging.LogFeaturesUsed(hcaSettings, MultiRunViewPanelDescriptor.MULTIRUNPANEL_ID,
                        "analysis_multiRun", log);
            }
        }
        # endregion
    }
}

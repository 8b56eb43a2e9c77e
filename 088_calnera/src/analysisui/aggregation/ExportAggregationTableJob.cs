/*
 * A background job that writes aggregation data to a file and can then open that file through the
 * shell. The constructor captures the data, the path, the options and the open flag. run creates a
 * writer whose format comes from the file name, runs the export, and then optionally launches the
 * file.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using calnera.objectstore.features.aggregation;

using calnera.browser.jobs;

using ExcelExport;
using ExcelExport.Exporter;

using calnera.ImageAbstraction;

using Rs = calnera.analysisui.Resources.ResourceStrings;

namespace calnera.analysisui.aggregation
{
    internal class ExportAggregationTableJob : Job 
    {
        private readonly AggregationData aggregationData;
        private readonly string exportFilename;
        private readonly objectstore.features.export.AggregationDataExportOptions exportOptions;
        private readonly bool openAfterExport;

        public ExportAggregationTableJob(AggregationData data, string filepath, objectstore.features.export.AggregationDataExportOptions options, bool openAfterExport)
        {
            this.Name = Rs.AggregationWindowExportDialog_ExportJobTitle;
            this.exportFilename = filepath;
            this.aggregationData = data;
            this.exportOptions = options;
            this.openAfterExport = openAfterExport;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // The format is taken from the file name's extension, not passed in, so the extension
            // decides what is written.
            var structuredWriter = StructuredWriter.Create(this.exportFilename, ExportSettings.GetFormatFromFilename(this.exportFilename), null);
            new objectstore.features.export.AggregationDataExport().Run(this.aggregationData, structuredWriter, this.exportOptions);

            if (openAfterExport) 
            {
                try
                {
                    // UseShellExecute lets the operating system open the file with its associated
                    // application. A failure is logged and does not fail the job.
                    Process.Start(new ProcessStartInfo() { FileName = this.exportFilename, UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Logger?.LogError("Process.Start failed {ex}", ex);
                }
            }

            // Cancellation is checked only once the export and the launch are done.
            return monitor.IsCanceled ? JobResult.CANCELED : JobResult.COMPLETED;
        }

        /// <summary>
        /// The logger is resolved on each access and falls back to NullLogger when no logger
        /// service is registered.
        /// </summary>
        private Microsoft.Extensions.Logging.ILogger Logger => Browser.GetApplicationService<Microsoft.Extensions.Logging.ILogger<ExportAggregationTableJob>>() ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<ExportAggregationTableJob>.Instance;
    }
}

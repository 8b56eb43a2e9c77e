/*
 * Computes one preview in a background job. While it runs, the job sets a global preview-mode flag
 * and asks the operation for a preview. When the operation is a core Operation, it also records a
 * usage event whose name and result state reflect cancellation, success or failure. A non-null
 * result gets the job's extra warnings and errors prepended and is wrapped in a PreviewFigure,
 * which callers read after a Finished result.
 */
using System.Drawing;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.browser;
using calnera.browser.jobs;

namespace calnera.analysis.ui.preview
{
    internal class PreviewJob : Job
    {
        private IPreviewAwareOperation? m_operation;
        private PreviewRequest m_request;
        private Rectangle m_viewBounds;
        private PreviewUsageLogger.ComputedEventData m_eventData;

        public PreviewJob(IPreviewAwareOperation operation, PreviewRequest request, Document document, Rectangle viewBounds, PreviewUsageLogger.ComputedEventData eventData)
        {
            Name = "Filter Preview";
            m_operation = operation;
            m_request = request;
            m_viewBounds = viewBounds;
            m_eventData = eventData;
            // Every preview job's rule conflicts with every other preview job's rule, whatever
            // document it was built for.
            Rule = new PreviewFiguresSchedulingRule(document);
        }

        /// <summary>
        /// Drops the operation, request and figure references, so PreviewFigure reads null
        /// afterwards.
        /// </summary>
        public override void Free()
        {
            base.Free();
            m_operation = null;
            m_request = default;
            PreviewFigure = null;
        }

        /// <summary>
        /// Set before run; these entries go in front of the operation's own warnings.
        /// </summary>
        public string[] PreviewWarnings { get; set; }

        public string[] PreviewErrors { get; set; }

        public PreviewFigure? PreviewFigure { get; private set; }

        public override JobResult run(calnera.ImageAbstraction.IProgressMonitor monitor)
        {
            if (monitor.IsCanceled)
            {
                return JobResult.Canceled;
            }
            try
            {
                Memory.InPreviewMode = true;
                monitor.Task = "Calculating Preview";
                PreviewResult previewResult;
                if (m_operation is calnera.analysis.core.Operation operation)
                {
                    var usageLog = new Vision.ProductUsage.UsageLogEntry(null) { ComponentId = operation.Descriptor.Identifier, EventName = "Preview_Computed", EventSource = "analysis_ui" };
                    using (var operationLog = new calnera.analysis.integration.AnalysisUsageLogEntry(usageLog, null))
                    {
                        usageLog.AddData(m_eventData);
                        // The operation sees the log entry only during GetPreview; the finally
                        // clears it even when GetPreview throws, before the using disposes the
                        // entry.
                        operation.UsageLogEntry = operationLog;
                        try
                        {
                            previewResult = m_operation.GetPreview(m_request, monitor);
                        }
                        finally
                        {
                            operation.UsageLogEntry = null;
                        }
                        if (monitor.IsCanceled)
                        {
                            usageLog.EventName = "Preview_Canceled";
                        }
                        // Cancellation takes precedence, then a null result counts as an error.
                        var resultEvent = monitor.IsCanceled ? Vision.ProductUsage.ResultEventData.Canceled : (previewResult != null ? Vision.ProductUsage.ResultEventData.Success : Vision.ProductUsage.ResultEventData.Error);
                        usageLog.AddResultState(resultEvent);
                    }
                }
                else
                {
                    previewResult = m_operation.GetPreview(m_request, monitor);
                }
                // A canceled monitor wins over any result, and a null result fails the job.
                if (monitor.IsCanceled)
                {
                    return JobResult.Canceled;
                };
                if (previewResult == null)
                {
                    return JobResult.Failed;
                }
                if (PreviewWarnings != null && PreviewWarnings.Length > 0)
                {
                    // Inserting at index 0 keeps the job's messages ahead of the operation's, in
                    // their own order.
                    previewResult.Warnings.InsertRange(0, PreviewWarnings);
                }
                if (PreviewErrors != null && PreviewErrors.Length > 0)
                {
                    previewResult.Errors.InsertRange(0, PreviewErrors);
                }
                // The figure is sized to the 2D bounds of the requested resolution, so its image
                // is upscaled to that size.
                PreviewFigure = new PreviewFigure(previewResult, m_request.DesiredResolution.Bounds2D, m_viewBounds);
                // Cancellation during figure creation still returns Canceled, although
                // PreviewFigure stays set until Free.
                if (monitor.IsCanceled)
                {
                    return JobResult.Canceled;
                };
                return JobResult.Finished;
            }
            finally
            {
                // Reset in finally so an exception or early return never leaves preview mode on.
                Memory.InPreviewMode = false;
            }
        }

        /// <summary>
        /// Jobs are grouped by the operation instance they compute, compared by reference.
        /// </summary>
        public override bool belongsTo(object family)
        {
            return family == m_operation;
        }
    }
}

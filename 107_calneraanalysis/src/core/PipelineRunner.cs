namespace calnera.analysis.core
{
    using ImageAbstraction;
    using Microsoft.Extensions.Logging;

    using calnera.analysis.preferences;
    using calnera.analysis.runner;

    public class PipelineRunner
    {
        /// <summary>
        /// Creates a simple PipelineRunner
        /// that implements basic behaviors
        /// such as resetting the pipeline
        /// after its execution or updating
        /// the progress monitor.
        /// </summary>
        public PipelineRunner()
        {
            this.RevertChanges = true;
            this.SaveChanges = false;
        }

        /// <summary>
        /// Runs the operations in order and stops at the first cancel or error. The finally block
        /// always logs the metric and resets the pipeline, so partial results are reverted or saved
        /// as set here.
        /// </summary>
        public virtual AnalysisJobResult RunPipeline(Pipeline pipeline, IProgressMonitor monitor)
        {
            if (AnalysisPreferences.Get().PipelineRunnerApplyCompatibilitySettings)
            {
                AnalysisCore.Site.ResetBehaviors(pipeline.CompatibilitySettings);
            }

            ILogger pipelineMetricLogger = AnalysisCore.LoggerFactory.CreateLogger<PipelineMetric>();
            // A metric is collected only when information logging is on; otherwise pipeline.Metric
            // stays as it was.
            if (pipelineMetricLogger.IsEnabled(LogLevel.Information))
            {
                pipeline.Metric = new PipelineMetric(null);
            }

            int numberOfOperations = pipeline.Count;
            monitor.BeginTask("Running pipeline", numberOfOperations);

            bool canceled = false;

            try
            {
                for (OperationAdapter? operationAdapter = pipeline.ActivateFirstOperation();
                     operationAdapter != null;
                     operationAdapter = pipeline.ActivateNextOperation())
                {
                    monitor.Task = operationAdapter.Name;

                    // Each operation takes one tick of the total, set to the operation count,
                    // given to BeginTask.
                    var subMonitor = new SubProgressMonitor(monitor, 1);

                    OperationResult result = RunOperation(operationAdapter, subMonitor);

                    subMonitor.Done();

                    // A cancel from the operation returns Canceled, but changes are reverted only
                    // if RevertChangesOnCancel is set and the monitor itself reports the cancel.
                    if (result.IsCanceled)
                    {
                        return AnalysisJobResult.Canceled;
                    }

                    if (result.IsError)
                    {
                        ErrorDescription errors = new ErrorDescription(result.Message, result.Exception, ErrorSolution.Abort);
                        errors.EventId = result.EventId;
                        // note that ErrorHandler can be null. If so we
                        // continue processing as if nothing was happening.
                        ErrorHandler?.HandleError(errors);
                        return AnalysisJobResult.Failed;
                    }

                    if (result.IsOk && result.HasWarning)
                    {
                        // note that ErrorHandler can be null. If so we
                        // continue processing as if nothing was happening.
                        ErrorHandler?.HandleWarning(result.Message);
                    }
                }
            }
            finally
            {
                pipelineMetricLogger.LogMetric(pipeline.Metric);
                pipeline.Metric = null;

                // If computation has been canceled,
                // we do not want to change anything in any cases.
                canceled = this.RevertChangesOnCancel && monitor.IsCanceled;
                // Reverting wins over saving: a true RevertChanges or a counted cancel reverts
                // even when SaveChanges is set.
                bool revertChanges = this.RevertChanges | canceled;

                monitor.Task = "Reset pipeline";
                pipeline.Reset(revertChanges, this.SaveChanges, monitor);
            }

            if (canceled)
            {
                return AnalysisJobResult.Canceled;
            }

            return AnalysisJobResult.Successful;
        }

        /// <summary>
        /// Gets or sets the error handler.
        /// The Runner will stop operation when an error occurs.
        /// </summary>
        public IErrorHandler? ErrorHandler { get; set; }

        /// <summary>
        /// Will all changes or newly added components be reverted
        /// at the end of the execution of the pipeline?.
        /// This calls Rollback on all added objects.
        /// The default behavior is to revert all changes.
        /// </summary>
        public bool RevertChanges { get; set; }

        /// <summary>
        /// In case a canceled monitor
        /// will revert all changes at the end of the execution of the pipeline?.
        /// This calls Rollback on all added objects.
        /// The default behavior is to revert all changes.
        /// </summary>
        public bool RevertChangesOnCancel { get; set; }

        /// <summary>
        /// Will all changes or newly added components be saved
        /// at the end of the execution of the pipeline?.
        /// This calls Commit on all added objects.
        /// The default behavior is to revert all changes.
        /// </summary>
        public bool SaveChanges { get; set; }

        /// <summary>
        /// Default implementation which calls OperationAdapter.Run directly.
        /// </summary>
        protected virtual OperationResult RunOperation(OperationAdapter operationAdapter, IProgressMonitor monitor)
        {
            return operationAdapter.Run(monitor, false);
        }
    }
}

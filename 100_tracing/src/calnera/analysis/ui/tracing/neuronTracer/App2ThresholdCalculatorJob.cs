/*
 * Works out an automatic threshold for a tracing operation's channel. It resolves the channel on
 * the operation's port and opens preview voxel storage for it. It then takes the timepoint from
 * the viewer's preview request, optionally crops the evaluation to the preview bounds, and
 * computes a histogram of that data. The threshold comes from that histogram. Callers read
 * Threshold, Histogram, Timepoint, Channel and Plane only after run returns SUCCESS; the preview
 * storage is closed on every exit path.
 */
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.tracing;
using calnera.analysis.tracing.neuronTracer;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.processing.data;
using System.Linq;
using calnera.analysis.runner;
using calnera.processing.settings;
using calnera.analysis.imageEvaluation;
using calnera.processing;
// using calnera.analysis.imageProcessing.tracing; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.ui.preview;
using System;


namespace calnera.analysis.ui.tracing.neuronTracer
{
    public class App2ThresholdCalculatorJob : DocumentJob
    {
        /// <summary>
        /// Stays -1 unless the view-bounds preference applies; then it holds the first Z plane of
        /// the preview bounds.
        /// </summary>
        public int Plane { get; private set; } = -1;

        public App2ThresholdCalculatorJob(ITracingOperation operation, ViewerContext context) : base(context?.getDocument())
        {            
            Operation = operation;
            Name = "Calculating threshold";
            ViewerContext = context;
        }

        private ITracingOperation Operation { get; }
        public double Threshold { get; private set; }
        public Histogram Histogram { get; private set; }
        public int Timepoint { get; private set; }
        public ChannelIdentifierWithComponent Channel { get; private set; }

        public ViewerContext ViewerContext { get; }

        public override JobResult run(IProgressMonitor monitor)
        {
            // Declared outside the try so the finally block can close it after early FAILURE
            // returns and caught exceptions as well.
            VoxelStorage? previewStorage = null;
            try
            {
                // Create preview channel
                var channelPort = Operation.ChannelPort;
                var channelIdentifier = StorageFactory.GetChannelIdentifier(channelPort, Operation.Channel);
                if (channelIdentifier == null)
                    return JobResult.FAILURE;
                Channel = new ChannelIdentifierWithComponent(
                    channelIdentifier,
                    Operation.Channel.Component);
                previewStorage =
                    StorageFactory.GetOrCreatePreviewVoxelStorage(channelPort, new[] { Channel });

                // Get preview settings (to get timepoint from operation)
                if (!Preview.ExtractRequest(Operation as Operation, ViewerContext, 1.0, out var previewRequest))
                    return JobResult.FAILURE;
                // The histogram request below covers only this single timepoint, taken from T1 of
                // the preview bounds.
                Timepoint = previewRequest.PreviewBounds.T1;

                var parameters = new EvaluationRequest(previewStorage, Channel.Channel, Timepoint, false)
                {
                    EvaluatorId = ImageEvaluationIdentifiers.HistogramEvaluatorID,
                    Settings = new[] { ProcessingSettings.Empty },
                    EvaluationAmount = EvaluationScenario.Medium,
                    Component = Operation.Channel.Component,
                };
                // With this preference set, the evaluation is limited to the overlap of the
                // storage's cropped bounds and the preview bounds. For example, cropped X 0..511
                // and preview X 100..299 leave X 100..299. If the two do not overlap, the job
                // fails.
                if (TracingPreferences.UseViewBoundsForAutoThreshold)
                {
                    // Apply preview bounds
                    Plane = previewRequest.PreviewBounds.Z1;
                    if (!Bounds4D.Intersects(parameters.Extent.CroppedBounds, previewRequest.PreviewBounds, out var newBounds))
                        return JobResult.FAILURE;
                    parameters.Extent.CroppedBounds = newBounds;
                }

                // Only the first histogram of the result is used. Cancellation is checked after
                // the calculation, so a cancelled run never stores a histogram or threshold.
                var histogram = ImageEvaluatorUtil.CalculateHistogram(parameters, monitor)?.FirstOrDefault();
                if (monitor.IsCanceled)
                    return JobResult.CANCEL;
                Histogram = histogram;
                // The estimate is given the preference's minimum percentile and the same monitor.
                Threshold = calnera.analysis.tracing.HistogramUtil.EstimateTreshold(histogram, TracingPreferences.MinThresholdPercentile, monitor);
                return JobResult.SUCCESS;
            }
            catch (Exception)
            {
                // Any exception thrown while resolving, reading or estimating is reported only as
                // FAILURE.
                return JobResult.FAILURE;
            }
            finally
            {
                previewStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }
    }
}

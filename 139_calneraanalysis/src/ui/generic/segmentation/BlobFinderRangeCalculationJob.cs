/*
 * Background job that measures the intensity range, and optionally a threshold, of the operation's
 * first non-null channel at the viewer's current time point. It works on either the current plane
 * or all planes. The job maps the viewer's plane and tick into preview storage coordinates and
 * runs one of two evaluators. It then checks the result and publishes it in Range. It returns
 * Error when the view model, extent or channel is missing, or when the result contains NaN or has
 * max <= min. It returns Cancel when evaluation yields nothing and the monitor was canceled.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.segmentation.operations;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.settings;
using System;
using System.Linq;

namespace calnera.analysis.ui.generic.segmentation
{
    class BlobFinderRangeCalculationJob : DocumentJob
    {
        ViewerContext m_context;
        BlobFinderSegmentationOperationBase m_operation;
        bool m_singlePlane;
        bool m_rangeOnly;

        /// <summary>
        /// Set by run only on the success paths; the calling tool reads it after JobFinished
        /// reports OK.
        /// </summary>
        public processing.data.ExtremaAndThreshold Range;

        public BlobFinderRangeCalculationJob(ViewerContext context, BlobFinderSegmentationOperationBase operation, bool singlePlane, bool rangeOnly) : base(context?.getDocument())
        {
            m_context = context;
            m_operation = operation;
            m_singlePlane = singlePlane;
            m_rangeOnly = rangeOnly;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            var stackViewModel = m_context?.getStackViewModel();
            if (stackViewModel == null)
                return JobResult.Error;

            var extent = Compatibility.FindExtent(m_operation.Pipeline, stackViewModel.getDocument(), stackViewModel.getScope());
            if (extent == null)
                return JobResult.Error;

            var channel = m_operation.GetNecessaryChannels()?.FirstOrDefault(ch => ch != null);
            if(channel == null)
                return JobResult.Error;

            var storage = StorageFactory.GetOrCreatePreviewVoxelStorage(m_operation.GetPrimaryInputPort(), new[] { channel }, removeOffset: false);
            try
            {
                // Converts viewer coordinates into storage coordinates through the two extents' Z
                // offsets: viewer plane 12, extent Z1 10 and storage Z1 0 give plane 2. The tick
                // is converted the same way using T1.
                var plane = (int)stackViewModel.getPlane() - extent.CroppedBounds.Z1 + storage.Extent.CroppedBounds.Z1;
                var tick = (int)stackViewModel.getTick() - extent.CroppedBounds.T1 + storage.Extent.CroppedBounds.T1;

                // A single-plane request restricts the evaluation to one plane; otherwise it
                // covers every plane of the tick.
                var request = m_singlePlane ? new EvaluationRequest(storage, channel.Channel, tick, plane) : new EvaluationRequest(storage, channel.Channel, tick);
                request.Component = channel.Component;

                // In range-only mode with exponential normalization only the minimum and maximum
                // are needed, so the plain extrema evaluator is used and Threshold is set to 0.
                if (m_rangeOnly && m_operation.UseExponentialNormalization)
                {
                    request.EvaluatorId = processing.ImageEvaluationIdentifiers.ExtremaEvaluatorID;
                    request.Settings = new[] { ProcessingSettings.Empty };
                    var evaluator = ImageEvaluatorUtil.Evaluate<processing.data.Extrema>(request, monitor)?.FirstOrDefault();
                    if (evaluator == null)
                        return monitor.IsCanceled ? JobResult.Cancel : JobResult.Error;

                    // Rejecting max <= min guarantees that consumers get a positive span.
                    if (double.IsNaN(evaluator.Minimum) || double.IsNaN(evaluator.Maximum) || evaluator.Maximum <= evaluator.Minimum)
                        return JobResult.Error;

                    Range = new processing.data.ExtremaAndThreshold
                    {
                        Minimum = evaluator.Minimum,
                        Maximum = evaluator.Maximum,
                        Threshold = 0,
                    };

                    return JobResult.OK;
                }

                // In every other case the LOG evaluator runs with the operation's diameter. It is
                // told whether only the range is wanted and whether exponential normalization
                // applies.
                request.EvaluatorId = processing.ImageEvaluationIdentifiers.LOGRangeAndThresholdEvaluatorID;
                request.Settings = new[]
                {
                    new LOGRangeAndEvaluatorSettings
                    {
                        Diameter = m_operation.Diameter,
                        EvaluateRangeOnly = m_rangeOnly,
                        UseExponentialNormalization = m_operation.UseExponentialNormalization
                    }
                };

                var range = ImageEvaluatorUtil.Evaluate<processing.data.ExtremaAndThreshold>(request, monitor)?.FirstOrDefault();
                if (range == null)
                    return monitor.IsCanceled ? JobResult.Cancel : JobResult.Error;

                if (double.IsNaN(range.Minimum) || double.IsNaN(range.Maximum) || double.IsNaN(range.Threshold) || range.Maximum <= range.Minimum)
                    return JobResult.Error;

                Range = range;
            }
            finally
            {
                // The preview storage is closed even after an early return or an exception.
                storage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }

            return JobResult.OK;
        }
    }
}

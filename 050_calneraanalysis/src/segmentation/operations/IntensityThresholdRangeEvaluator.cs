/*
 * Computes threshold ranges from intensity histograms and passes them to the region mask creator.
 * The PreparationRange setting decides how often this happens: once for the whole image set in
 * Prepare, once per frame or once per z-plane in PrepareFrame, or per block in PrepareBlock using
 * results stored earlier for each plane. Evaluate builds histograms over an extent and turns each
 * one into lower and upper values using the chosen method. For compound pixel types it combines
 * the values of every component. ExtremaBuffer carries results between calls and Prepare clears
 * it, so Prepare comes first, then PrepareFrame, then (in Plane mode) PrepareBlock.
 */
using System.Linq;
using calnera.analysis.segmentation.creators;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.analysis.segmentation.operations
{
    internal class IntensityThresholdRangeEvaluator
    {
        private IntensityThresholdSegmentationSettings m_settings;
        private SegmentationInput m_input;
        private ThresholdingRegionMaskCreator m_regionMaskCreator;
        /// <summary>
        /// Holds either one preparation or one per z index, written by the Prepare methods and read
        /// back by PrepareFrame and PrepareBlock.
        /// </summary>
        private PreparationEvaluationBuffer<NullableExtrema> ExtremaBuffer;

        public IntensityThresholdRangeEvaluator(IntensityThresholdSegmentationSettings Settings, SegmentationInput Input, ThresholdingRegionMaskCreator RegionMaskCreator)
        {
            m_settings = Settings;
            m_input = Input;
            m_regionMaskCreator = RegionMaskCreator;
            ExtremaBuffer = new PreparationEvaluationBuffer<NullableExtrema>();
        }

        /// <summary>
        /// In ImageSet mode this evaluates the full extent once and updates the creator's range
        /// straight away. Every other mode only clears the buffer and returns Ok, leaving the work
        /// to PrepareFrame.
        /// </summary>
        public OperationResult Prepare(Extent extent, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // Clearing first drops any earlier run's entries, so later reads cannot pick up stale
            // per-plane or per-frame extrema.
            ExtremaBuffer.Clear();
            if (m_settings.PreparationRange != PreparationRange.ImageSet)
                return OperationResult.Ok();
            OperationResult result = this.Evaluate(extent, processingFlags, out NullableExtrema extrema, monitor);
            if (!result.IsOk)
                return result;
            ExtremaBuffer.SetPreparation(extrema);
            this.m_regionMaskCreator.UpdateRange(this.m_input.InputVoxelStorage.GetPixelType(), extrema, null, false);
            return result;
        }

        /// <summary>
        /// Plane mode evaluates every plane of the frame and stores the results by z, but does not
        /// update the creator; PrepareBlock does that. TimePoint mode evaluates the frame, stores
        /// the result and updates the range at once. ImageSet goes to the default case because
        /// Prepare already handled it.
        /// </summary>
        internal OperationResult PrepareFrame(Extent extent, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            switch (this.m_settings.PreparationRange)
            {
                case PreparationRange.Plane:
                    return this.PrepareForPlane(extent, frame, processingFlags | ProcessingFlags.SinglePlane | ProcessingFlags.SingleFrame, monitor);
                case PreparationRange.TimePoint:
                    OperationResult result = this.PrepareForFrame(extent, frame, processingFlags | ProcessingFlags.SingleFrame, monitor);
                    if (!result.IsOk)
                        return result;
                    NullableExtrema preparation = this.ExtremaBuffer.GetPreparation();
                    this.m_regionMaskCreator.UpdateRange(this.m_input.InputVoxelStorage.GetPixelType(), preparation, null, false);
                    return result;
                default:
                    return OperationResult.Ok();
            }
        }

        internal void PrepareBlock(Block block)
        {
            if (this.m_settings.PreparationRange != PreparationRange.Plane)
                return;
            // The block's front z selects which stored plane's extrema are used. This depends on
            // PrepareFrame having filled the buffer for that frame in Plane mode.
            NullableExtrema preparation = this.ExtremaBuffer.GetPreparation(block.Region.Front);
            this.m_regionMaskCreator.UpdateRange(this.m_input.InputVoxelStorage.GetPixelType(), preparation, null, false);
        }

        /// <summary>
        /// Evaluates the subset for one frame and overwrites the single buffered preparation;
        /// PrepareFrame then reads it back.
        /// </summary>
        private OperationResult PrepareForFrame(Extent extent, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            Extent subset = RegionUtils.GetSubset(extent, frame);
            OperationResult operationResult = this.Evaluate(subset, processingFlags, out NullableExtrema extrema, monitor);
            this.ExtremaBuffer.SetPreparation(extrema);
            return operationResult;
        }

        private OperationResult PrepareForPlane(Extent extent, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // One progress unit per plane, each handed to its Evaluate as a sub-monitor; for
            // example, a cropped bounds with SizeZ 5 gives five units.
            monitor.BeginTask((double)extent.CroppedBounds.SizeZ);
            OperationResult operationResult = OperationResult.Ok();
            for (int z = extent.CroppedBounds.Z1; z <= extent.CroppedBounds.Z2; ++z)
            {
                Extent subset = RegionUtils.GetSubset(extent, frame, z);
                NullableExtrema extrema;
                // Results add up across planes. The loop stores the current plane's extrema and
                // then stops at the first result that is not Ok.
                operationResult += this.Evaluate(subset, processingFlags, out extrema, new SubProgressMonitor(monitor, 1.0));
                this.ExtremaBuffer.SetPreparation(z, extrema);
                if (!operationResult.IsOk)
                    return operationResult;
            }
            return operationResult;
        }

        /// <summary>
        /// Progress is split into two units, and histogram calculation takes one through its own
        /// sub-monitor. A missing channel, a cancellation or a null histogram array each return
        /// before any extrema are set, so extrema stays empty.
        /// </summary>
        private OperationResult Evaluate(Extent extent, ProcessingFlags processingFlags, out NullableExtrema extrema, IProgressMonitor monitor)
        {
            extrema = new NullableExtrema();
            ChannelIdentifierWithComponent inputChannel = this.m_input.InputChannel;
            if (inputChannel == null)
                return OperationResult.Error("Missing channel");
            EvaluationRequest request = new EvaluationRequest(this.m_input.InputVoxelStorage, inputChannel.Channel, extent, processingFlags, false);
            monitor.BeginTask(2.0);
            Histogram[] histograms = ImageEvaluatorUtil.CalculateHistogram(request, new SubProgressMonitor(monitor, 1.0));
            if (monitor.IsCanceled)
                return OperationResult.Canceled();
            if (histograms == null)
                return OperationResult.Error("Could not prepare.");
            // Compound pixel types give one histogram per component, matched to info.GetComponent
            // by index. A side is filled only if every component produced a value for it. For
            // example, Auto with BrightObjects gives only lower values, so UpperThreshold stays
            // null.
            if (extent.PixelType.Info() is ICompoundPixelTypeInformation info)
            {
                NullableDoubleExtrema[] componentExtrema = histograms.Select(h => this.GetExtrema(h, monitor)).ToArray();
                if (componentExtrema.All(e => e.LowerThreshold.HasValue))
                {
                    extrema.LowerThreshold = new IntensityThreshold();
                    for (int index = 0; index < componentExtrema.Length; ++index)
                    {
                        IPixelTypeComponent component = info.GetComponent(index);
                        extrema.LowerThreshold[component] = componentExtrema[index].LowerThreshold.Value;
                    }
                }
                if (componentExtrema.All(e => e.UpperThreshold.HasValue))
                {
                    extrema.UpperThreshold = new IntensityThreshold();
                    for (int index = 0; index < componentExtrema.Length; ++index)
                    {
                        IPixelTypeComponent component = info.GetComponent(index);
                        extrema.UpperThreshold[component] = componentExtrema[index].UpperThreshold.Value;
                    }
                }
            }
            else
            {
                // For a single-component pixel type only the first histogram is used, and a side
                // that GetExtrema did not produce becomes null.
                NullableDoubleExtrema singleExtrema = this.GetExtrema(histograms[0], monitor);
                extrema.LowerThreshold = singleExtrema.LowerThreshold.HasValue ? new IntensityThreshold() { Value = singleExtrema.LowerThreshold.Value } : null;
                extrema.UpperThreshold = singleExtrema.UpperThreshold.HasValue ? new IntensityThreshold() { Value = singleExtrema.UpperThreshold.Value } : null;
            }
            return OperationResult.Ok();
        }

        /// <summary>
        /// Auto and Quantile set one side only: the lower bound for bright objects and the upper
        /// bound otherwise. QuantileRange sets both sides from separate quantiles. Any other method
        /// name leaves both null.
        /// </summary>
        private IntensityThresholdRangeEvaluator.NullableDoubleExtrema GetExtrema(
          Histogram histogram,
          IProgressMonitor monitor)
        {
            IntensityThresholdRangeEvaluator.NullableDoubleExtrema nullableDoubleExtrema = new IntensityThresholdRangeEvaluator.NullableDoubleExtrema();
            switch (this.m_settings.Method)
            {
                case "Auto":
                    double val = HistogramThresholder.Compute(m_settings.ThresholdType, histogram, monitor);
                    if (this.m_settings.BrightObjects)
                    {
                        nullableDoubleExtrema.LowerThreshold = new double?(val);
                        break;
                    }
                    // For dark objects the upper bound is moved just below the automatic threshold
                    // through LessThan. The Quantile case uses its value unchanged.
                    nullableDoubleExtrema.UpperThreshold = new double?(this.LessThan(val));
                    break;
                case "Quantile":
                    double quantile = HistogramThresholder.ComputeQuantile(m_settings.Quantile, histogram, monitor);
                    if (this.m_settings.BrightObjects)
                    {
                        nullableDoubleExtrema.LowerThreshold = new double?(quantile);
                        break;
                    }
                    nullableDoubleExtrema.UpperThreshold = new double?(quantile);
                    break;
                case "QuantileRange":
                    nullableDoubleExtrema.LowerThreshold = new double?(HistogramThresholder.ComputeQuantile(m_settings.LowerQuantile, histogram, monitor));
                    nullableDoubleExtrema.UpperThreshold = new double?(HistogramThresholder.ComputeQuantile(m_settings.UpperQuantile, histogram, monitor));
                    break;
            }
            return nullableDoubleExtrema;
        }

        /// <summary>
        /// For integer pixel types this subtracts one, for example 128 becomes 127. For
        /// floating-point types it scales by 0.9999, for example 100.0 becomes 99.99.
        /// </summary>
        private double LessThan(double threshold)
        {
            IPixelTypeInformation info = this.m_input.InputVoxelStorage.GetPixelType().Info();
            return !info.IsFloatingPoint ? threshold - 1.0 : threshold * 0.9999;
        }

        /// <summary>
        /// Per-histogram result, where null means the method gave no value for that side.
        /// </summary>
        private record NullableDoubleExtrema
        {
            public double? LowerThreshold;
            public double? UpperThreshold;
        }
    }
}

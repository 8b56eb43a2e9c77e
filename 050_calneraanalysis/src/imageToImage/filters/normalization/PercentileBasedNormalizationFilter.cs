/*
 * Normalizes intensities to a range given by two quantiles of each histogram. The user's choices
 * live in a private QuantileRangeThresholdSettings, which Configure validates. Evaluate computes
 * histograms and turns each one into an ExtremaAndRangeOfInterest holding both the full range and
 * the quantile range. GetProcessingSettings converts that array into one NormalizationSettings per
 * entry. MaintainOutliers only changes the target percentiles written into those settings.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using System.Linq;

namespace calnera.analysis.imageToImage.filters.normalization
{
    public class PercentileBasedNormalizationFilter : FullIntensityRangePreparationImageToImageFilter<ExtremaAndRangeOfInterest>
    {
        public PercentileBasedNormalizationFilter()
            : base(ImageToImageIdentifiers.NormalizationFilterID)
        {
            m_settings = new QuantileRangeThresholdSettings
            {
                LowerQuantile = RegionMaskWorkingComplexity,
                UpperQuantile = 0.95,
                MaintainOutliers = false
            };
        }

        public double LowerQuantile
        {
            get => (m_settings as QuantileRangeThresholdSettings).LowerQuantile;
            set
            {
                if (LowerQuantile != value)
                {
                    (m_settings as QuantileRangeThresholdSettings).LowerQuantile = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double UpperQuantile
        {
            get => (m_settings as QuantileRangeThresholdSettings).UpperQuantile;
            set
            {
                if (UpperQuantile != value)
                {
                    (m_settings as QuantileRangeThresholdSettings).UpperQuantile = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public bool MaintainOutliers
        {
            get => (m_settings as QuantileRangeThresholdSettings).MaintainOutliers;
            set
            {
                if (MaintainOutliers != value)
                {
                    (m_settings as QuantileRangeThresholdSettings).MaintainOutliers = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        #region Filter

        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            // Quantiles are fractions, and valid pairs satisfy 0 <= lower < upper <= 1. For
            // example, 0.05 and 0.95 pass, 0 and 1 pass, and 0.5 and 0.5 fail this first check.
            if (LowerQuantile >= UpperQuantile)
            {
                return OperationResult.Error($"Lower percentile has to be lower than upper percentile.");
            }
            if (LowerQuantile < 0)
            {
                return OperationResult.Error($"Lower percentile has to be larger than 0 %.");
            }
            if (UpperQuantile > 1)
            {
                return OperationResult.Error($"Upper percentile has to be less than 100 %.");
            }
            return OperationResult.Ok();
        }
        #endregion Filter

        #region Preparation

        protected override OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, ProcessingFlags processingFlags, out ExtremaAndRangeOfInterest[] evaluation, IProgressMonitor monitor)
        {
            evaluation = null;
            // Two progress units: the histogram pass gets one through a SubProgressMonitor, and
            // the rest is closed by Done after the quantile pass.
            monitor.BeginTask(2);

            // calculate histogram
            var request = new EvaluationRequest(storage, channel, extent, processingFlags, useCroppedBounds: false);
            var histograms = ImageEvaluatorUtil.CalculateHistogram(request, new SubProgressMonitor(monitor, 1));
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            if (histograms == null)
            {
                return OperationResult.Error("Could not prepare.");
            }

            // Each histogram yields one entry, in the same order, holding its raw Minimum and
            // Maximum and the values at the lower and upper quantiles. For example, a histogram
            // spanning 0 to 4095 whose quantiles fall at 120 and 3000 gives 0 / 120 / 3000 / 4095.
            evaluation = histograms
                .Select(h =>
                {
                    // calculate min max values based on histogram
                    double low = HistogramThresholder.ComputeQuantile(LowerQuantile, h, monitor);
                    double high = HistogramThresholder.ComputeQuantile(UpperQuantile, h, monitor);

                    return new ExtremaAndRangeOfInterest
                    {
                        Minimum = h.Minimum, // original minimum
                        MinimumOfInterest = low, // percentile based minimum
                        MaximumOfInterest = high, // percentile based maximum
                        Maximum = h.Maximum // original maximum
                    };
                })
                .ToArray();

            monitor.Done();
            return MonitorUtils.Result(monitor);
        }

        /// <summary>
        /// With no evaluation, the settings span the whole number line, with target percentiles 0
        /// and 1. Otherwise each entry becomes a NormalizationSettings carrying its full and
        /// quantile ranges. The targets are 0 and 1 when MaintainOutliers is false, and
        /// RegionMaskWorkingComplexity and 0.95 when it is true.
        /// </summary>
        protected override IProcessingSettings[] GetProcessingSettings(ExtremaAndRangeOfInterest[] evaluation, PixelSize pixelSize, PixelType pixelType)
        {
            if (evaluation == null)
            {
                return new IProcessingSettings[] { new NormalizationSettings { Minimum = double.NegativeInfinity, Maximum = double.PositiveInfinity, MinimumOfInterest = double.NegativeInfinity, MaximumOfInterest = double.PositiveInfinity, TargetMinimumPercentile = 0, TargetMaximumPercentile = 1 } };
            }
            var ranges = evaluation.Select(e =>
                new NormalizationSettings
                {
                    Minimum = e.Minimum,
                    Maximum = e.Maximum,
                    MinimumOfInterest = e.MinimumOfInterest,
                    MaximumOfInterest = e.MaximumOfInterest,
                    TargetMinimumPercentile = MaintainOutliers ? RegionMaskWorkingComplexity : 0,
                    TargetMaximumPercentile = MaintainOutliers ? 0.95 : 1
                })
                .ToArray();

            return ranges;
        }
        #endregion Preparation

        /// <summary>
        /// Holds the three user values behind the public properties. GetProcessingSettings here
        /// does not return this object; it builds NormalizationSettings from the evaluation
        /// instead.
        /// </summary>
        private class QuantileRangeThresholdSettings : IProcessingSettings
        {
            public double LowerQuantile;
            public double UpperQuantile;
            public bool MaintainOutliers;
        }
    }
}

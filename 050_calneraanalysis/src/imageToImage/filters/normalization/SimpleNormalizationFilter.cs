/*
 * Normalizes intensities using the measured minimum and maximum of the data, with no user
 * parameters and no Configure override. Evaluate runs the extrema evaluator with m_settings and
 * returns one Extrema per evaluated range. GetProcessingSettings copies each entry into a
 * MinMaxProcessingSettings, or returns a single unbounded range when nothing was evaluated.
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
    public class SimpleNormalizationFilter : FullIntensityRangePreparationImageToImageFilter<Extrema>
    {
        public SimpleNormalizationFilter()
            : base(ImageToImageIdentifiers.SimpleNormalizationFilterID)
        {
            m_settings = new MinMaxProcessingSettings();
        }

        #region Preparation

        protected override OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, ProcessingFlags processingFlags, out Extrema[] evaluation, IProgressMonitor monitor)
        {
            evaluation = null;

            // calculate extrema
            var request = new EvaluationRequest(storage, channel, extent, processingFlags, useCroppedBounds: false)

            {
                EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
                Settings = new IProcessingSettings[] { m_settings }
            };
            var extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor);

            // Cancellation takes precedence over a null result, so an aborted run returns
            // Canceled.
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            if (extrema == null)
            {
                return OperationResult.Error("Could not prepare.");
            }

            evaluation = extrema;

            return MonitorUtils.Result(monitor);
        }

        protected override IProcessingSettings[] GetProcessingSettings(Extrema[] evaluation, PixelSize pixelSize, PixelType pixelType)
        {
            if (evaluation == null)
            {
                return new IProcessingSettings[] { new MinMaxProcessingSettings { Minimum = double.NegativeInfinity, Maximum = double.PositiveInfinity } };
            }
            // Order is kept: the n-th Extrema becomes the n-th settings object, so an entry
            // spanning 5–250 becomes Minimum 5, Maximum 250.
            var ranges = evaluation.Select(e => new MinMaxProcessingSettings { Minimum = e.Minimum, Maximum = e.Maximum })
                .ToArray();
            return ranges;
        }
        #endregion Preparation
    }
}

/*
 * Applies a sigmoid intensity mapping set by Mean and Difference and bounded by the intensity
 * range of the data. Evaluate finds that range: measured extrema for floating-point pixel types,
 * and the fixed span from 0 to the type's MaxValue otherwise. GetProcessingSettings combines each
 * range with the current Mean and Difference into one SigmoidSettings per entry. Configure only
 * requires a positive Difference.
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
    public class SigmoidIntensityFilter : FullIntensityRangePreparationImageToImageFilter<Extrema>
    {
        public SigmoidIntensityFilter()
            : base(ImageToImageIdentifiers.SigmoidFilterID)
        {
            m_settings = new SigmoidSettings
            {
                Mean = 127,
                Difference = 30
            };
        }

        public double Mean
        {
            get => (m_settings as SigmoidSettings).Mean;
            set
            {
                if (Mean != value)
                {
                    (m_settings as SigmoidSettings).Mean = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double Difference
        {
            get => (m_settings as SigmoidSettings).Difference;
            set
            {
                if (Difference != value)
                {
                    (m_settings as SigmoidSettings).Difference = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        #region Filter

        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            if(Difference <= 0)
            {
                return OperationResult.Error($"Difference has to be larger than 0.");
            }
            return OperationResult.Ok();
        }
        #endregion Filter

        #region Preparation

        protected override OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, ProcessingFlags processingFlags, out Extrema[] evaluation, IProgressMonitor monitor)
        {
            evaluation = null;
            // Floating-point data gets its extrema measured with the extrema evaluator; integer
            // types skip this pass entirely.
            if (extent.PixelType.Info().IsFloatingPoint)
            {
                var request = new EvaluationRequest(storage, channel, extent, processingFlags, useCroppedBounds: false)
                {
                    EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
                    Settings = new IProcessingSettings[] { m_settings }
                };
                var histogram = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor);

                // Cancellation is checked before null, so an aborted run reports Canceled rather
                // than an error.
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }

                if (histogram == null)
                {
                    return OperationResult.Error("Could not prepare.");
                }

                evaluation = histogram;
            }
            else
            {
                // A single fixed range from 0 to the pixel type's MaxValue; no pixel data is read
                // on this path.
                evaluation = new Extrema[] { new Extrema() { Minimum = 0, Maximum = extent.PixelType.Info().MaxValue } };
            }

            return MonitorUtils.Result(monitor);
        }

        /// <summary>
        /// Without an evaluation, Mean and Difference are paired with an unbounded range. Otherwise
        /// each Extrema entry yields its own SigmoidSettings. For example, entries 0–1 and -3–7
        /// give two settings that differ only in Minimum and Maximum.
        /// </summary>
        protected override IProcessingSettings[] GetProcessingSettings(Extrema[] evaluation, PixelSize pixelSize, PixelType pixelType)
        {
            if (evaluation == null)
            {
                return new IProcessingSettings[] { new SigmoidSettings { Mean = Mean, Difference = Difference, Minimum = double.NegativeInfinity, Maximum = double.PositiveInfinity } };
            }
            var ranges = evaluation.Select(e =>
                new SigmoidSettings
                {
                    Mean = Mean,
                    Difference = Difference,
                    Minimum = e.Minimum,
                    Maximum = e.Maximum
                })
                .ToArray();

            return ranges;
        }
        #endregion Preparation
    }
}

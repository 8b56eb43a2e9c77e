/*
 * Configures Canny edge detection and, before a frame is processed, measures intensity extrema
 * that are folded into the settings handed to processing. The constructor fills m_settings with a
 * diameter, two thresholds and a NaN minimum and maximum. PrepareFrame either runs the Canny
 * evaluator and keeps the returned Extrema array in m_extrema, or clears it for a non-tiled
 * preview. GetProcessingSettings then returns either m_settings alone or one settings copy per
 * stored Extrema, so PrepareFrame must run first for measured ranges to take effect. Every real
 * change to the diameter or a threshold is followed by CleanProcessingPropertiesBuffer.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using calnera.units;
using System;
using System.Linq;

namespace calnera.analysis.imageToImage.filters.edgeDetection
{
    public class CannyEdgeDetectionFilter : FullIntensityRangeImageToImageFilter
    {
        public const int MaxKernelSize = 511;

        public CannyEdgeDetectionFilter()
            : base(calnera.processing.ImageToImageIdentifiers.CannyEdgeDetectionID)
        {
            m_settings = new CannyEdgeDetectionSettings
            {
                Diameter = 5,
                LowerThreshold = 10,
                UpperThreshold = 20,
                Minimum = double.NaN, // to be calculated
                Maximum = double.NaN// to be calculated
            };
        }


        public double Diameter
        {
            get => (m_settings as CannyEdgeDetectionSettings).Diameter;
            set
            {
                if (Diameter != value)
                {
                    (m_settings as CannyEdgeDetectionSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double LowerThreshold
        {
            get => (m_settings as CannyEdgeDetectionSettings).LowerThreshold;
            set
            {
                if (LowerThreshold != value)
                {
                    (m_settings as CannyEdgeDetectionSettings).LowerThreshold = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double UpperThreshold
        {
            get => (m_settings as CannyEdgeDetectionSettings).UpperThreshold;
            set
            {
                if (UpperThreshold != value)
                {
                    (m_settings as CannyEdgeDetectionSettings).UpperThreshold = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        #region commons

        /// <summary>
        /// Reports the relative work of each processing step: step 2 costs SeedLoadingComplexity,
        /// step 4 costs 1 for the extrema pass, and every other step costs 0.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step)
        {
            switch (step)
            {
                case 2:
                    {
                        return SeedLoadingComplexity;
                    }
                case 4:
                    {
                        return 1; // min max calculation is done in here
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        #endregion commons

        #region Filter

        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            var min = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
            if (runsIn3D)
            {
                min = Math.Min(min, extent.PixelSize.Z);
            }

            // Example: a pixel size of 1 x 1 allows diameters from 1 to 511; in 3D, a Z spacing of
            // 2 leaves min at 1.
            var maxResult = MaxKernelSize * min;
            if (Diameter > maxResult)
            {
                return OperationResult.Error($"Diameter has to be equal to or less than {Length.Micrometers(maxResult).AsUnitValue().StringValue}");
            }
            if (Diameter < min)
            {
                return OperationResult.Error($"Diameter has to be at least {Length.Micrometers(min).AsUnitValue().StringValue}");
            }
            // Equal thresholds are rejected as well, for example 20 and 20.
            if (LowerThreshold >= UpperThreshold)
            {
                return OperationResult.Error($"Lower threshold has to be lower than upper threshold.");
            }
            return OperationResult.Ok();
        }
        #endregion Filter


        #region Preparation

        public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifier channel, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // Non-tiled previews skip the evaluation. Minimum and Maximum go back to NaN, and
            // m_extrema is cleared so that GetProcessingSettings falls back to the bare settings.
            // Tiled previews and full runs take the measuring path below.
            if (processingFlags.HasFlag(ProcessingFlags.Preview) && !processingFlags.HasFlag(ProcessingFlags.Tiled))
            {
                (m_settings as CannyEdgeDetectionSettings).Minimum = double.NaN;
                (m_settings as CannyEdgeDetectionSettings).Maximum = double.NaN;
                m_extrema = null;
                monitor.Done();
                return OperationResult.Ok();
            }

            // The evaluator receives the current settings, so it sees the diameter and thresholds;
            // the bounds are not cropped.
            var request = new EvaluationRequest(storage, channel, frame, useCroppedBounds: false)
            {
                EvaluatorId = ImageEvaluationIdentifiers.CannyEdgeDetectionEvaluatorID,
                Settings = new IProcessingSettings[] { m_settings },
                EvaluationFlags = processingFlags,

            };
            var extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor);

            // Cancellation is checked before the null test, so a cancelled evaluation reports
            // Canceled rather than an error.
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            if (extrema == null)
            {
                return OperationResult.Error("Could not prepare frame.");
            }

            // Kept for GetProcessingSettings; the preview path clears this field.
            m_extrema = extrema;

            return MonitorUtils.Result(monitor);
        }


        /// <summary>
        /// With no stored extrema this returns m_settings itself. Otherwise it builds one new
        /// settings object per Extrema entry, copying the diameter and thresholds and taking that
        /// entry's Minimum and Maximum. For example, entries with ranges 0–255 and 12–90 produce
        /// two settings objects in that order. pixelSize and pixelType are not read here.
        /// </summary>
        protected override IProcessingSettings[] GetProcessingSettings(PixelSize pixelSize, PixelType pixelType)
        {
            if (m_extrema == null)
            {
                return new IProcessingSettings[] { m_settings };
            }
            var settings = m_settings as CannyEdgeDetectionSettings;
            IProcessingSettings[] ranges = m_extrema
                .Select(e => new CannyEdgeDetectionSettings { Diameter = settings.Diameter, LowerThreshold = settings.LowerThreshold, UpperThreshold = settings.UpperThreshold, Minimum = e.Minimum, Maximum = e.Maximum })
                .ToArray();

            return ranges;
        }

        #endregion

        /// <summary>
        /// One entry per range returned by the Canny evaluator; null until a measuring PrepareFrame
        /// succeeds.
        /// </summary>
        private Extrema[] m_extrema;
    }
}

/*
 * Configures gradient-magnitude edge detection with a single diameter. For each frame it measures
 * intensity extrema that become the Minimum and Maximum of the settings used for processing.
 * m_settings is a DiameterMinMaxProcessingSettings whose range starts as NaN. PrepareFrame stores
 * the gradient-magnitude evaluator's Extrema array in m_extrema, or clears it and the range for a
 * non-tiled preview. GetProcessingSettings reads m_extrema, so its result depends on the last
 * PrepareFrame call.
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
    public class GradientMagnitudeEdgeDetectionFilter : FullIntensityRangeImageToImageFilter
    {
        public const int MaxKernelSize = 255;

        public GradientMagnitudeEdgeDetectionFilter()
            : base(calnera.processing.ImageToImageIdentifiers.GradientMagnitudeEdgeDetectionID)
        {
            m_settings = new DiameterMinMaxProcessingSettings
            {
                Diameter = 5,
                Minimum = double.NaN, // to be calculated
                Maximum = double.NaN// to be calculated
            };
        }


        public double Diameter
        {
            get => (m_settings as DiameterMinMaxProcessingSettings).Diameter;
            set
            {
                if (Diameter != value)
                {
                    (m_settings as DiameterMinMaxProcessingSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        #region Filter

        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            var min = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
            if (runsIn3D)
            {
                min = Math.Min(min, extent.PixelSize.Z);
            }

            // Only the diameter is checked: it must lie between the smallest spacing and 255 times
            // that spacing, e.g. 0.25 to 63.75 for a spacing of 0.25.
            var maxResult = MaxKernelSize * min;
            if (Diameter > maxResult)
            {
                return OperationResult.Error($"Diameter has to be equal to or less than {Length.Micrometers(maxResult).AsUnitValue().StringValue}");
            }
            if (Diameter < min)
            {
                return OperationResult.Error($"Diameter has to be at least {Length.Micrometers(min).AsUnitValue().StringValue}");

            }
            return OperationResult.Ok();
        }

        #endregion Filter

        #region Preparation

        /// <summary>
        /// Step 2 is weighted with SeedLoadingComplexity and step 4 with 1 for the extrema pass;
        /// all other steps report no work.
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

        public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifier channel, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // A non-tiled preview does no measurement: the range returns to NaN, m_extrema is
            // dropped and the monitor is marked done right away.
            if (processingFlags.HasFlag(ProcessingFlags.Preview) && !processingFlags.HasFlag(ProcessingFlags.Tiled))
            {
                (m_settings as DiameterMinMaxProcessingSettings).Minimum = double.NaN;
                (m_settings as DiameterMinMaxProcessingSettings).Maximum = double.NaN;
                m_extrema = null;
                monitor.Done();
                return OperationResult.Ok();
            }
            var request = new EvaluationRequest(storage, channel, frame, useCroppedBounds: false)
            {
                EvaluatorId = ImageEvaluationIdentifiers.GradientMagnitudeEvaluatorID,
                Settings = new IProcessingSettings[] { m_settings },
                EvaluationFlags = processingFlags,
            };
            var extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor);

            // Cancellation takes precedence over a null result, so an aborted run returns Canceled
            // instead of an error.
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            if (extrema == null)
            {
                return OperationResult.Error("Could not prepare frame.");
            }

            // Replaced only after a successful, uncancelled evaluation; on the error or cancel
            // paths the previous array stays.
            m_extrema = extrema;

            return MonitorUtils.Result(monitor);
        }


        /// <summary>
        /// Falls back to m_settings when nothing was measured. Otherwise it returns one
        /// DiameterMinMaxProcessingSettings per Extrema entry, with the shared diameter and that
        /// entry's range, so three entries give three settings.
        /// </summary>
        protected override IProcessingSettings[] GetProcessingSettings(PixelSize pixelSize, PixelType pixelType)
        {
            if (m_extrema == null)
            {
                return new IProcessingSettings[] { m_settings };
            }
            var settings = m_settings as DiameterMinMaxProcessingSettings;
            IProcessingSettings[] ranges = m_extrema
                .Select(e => new DiameterMinMaxProcessingSettings { Diameter = settings.Diameter, Minimum = e.Minimum, Maximum = e.Maximum })
                .ToArray();

            return ranges;
        }

        #endregion Preparation

        /// <summary>
        /// Extrema from the last successful measuring PrepareFrame; null when there is none.
        /// </summary>
        private Extrema[] m_extrema;
    }
}

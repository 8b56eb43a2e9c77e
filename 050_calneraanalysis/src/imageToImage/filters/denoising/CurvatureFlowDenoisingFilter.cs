/*
 * Holds the parameters of a curvature-flow denoising step and validates them against the voxel
 * spacing. m_settings is a CurvatureFlowDenoisingSettings created in the constructor. Diameter
 * maps to its Diameter field and StrengthPercentage maps to its TimeStep field. Each setter clears
 * the processing-properties buffer only on a real change. Configure bounds the diameter by the
 * smallest pixel size and requires the strength to be a fraction from 0 to 1.
 */
using calnera.analysis.core;
using calnera.units;
using System;

namespace calnera.analysis.imageToImage.filters.denoising
{
    public class CurvatureFlowDenoisingFilter : ImageToImageFilter
    {
        /// <summary>
        /// Largest kernel width in pixels; together with the smallest pixel size it sets the
        /// diameter ceiling in Configure.
        /// </summary>
        public const int MaxKernelSize = 511;

        public CurvatureFlowDenoisingFilter()
            : base(calnera.processing.ImageToImageIdentifiers.CurvatureFlowDiffusionDenoisingFilterID)
        {
            m_settings = new calnera.processing.settings.CurvatureFlowDenoisingSettings
            {
                Diameter = 5,
                TimeStep = 1
            };
        }

        public double Diameter
        {
            get => (m_settings as calnera.processing.settings.CurvatureFlowDenoisingSettings).Diameter;
            set
            {
                if (Diameter != value)
                {
                    (m_settings as calnera.processing.settings.CurvatureFlowDenoisingSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }
      

        /// <summary>
        /// Stored in the TimeStep field as a fraction; the default of 1 corresponds to the 100 %
        /// named in Configure's message.
        /// </summary>
        public double StrengthPercentage
        {
            get => (m_settings as calnera.processing.settings.CurvatureFlowDenoisingSettings).TimeStep;
            set
            {
                if (StrengthPercentage != value)
                {
                    (m_settings as calnera.processing.settings.CurvatureFlowDenoisingSettings).TimeStep = value;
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

            // Example: in 2D, a pixel size of 0.5 x 0.4 gives min 0.4 and a ceiling of 511 * 0.4 =
            // 204.4, so diameters from 0.4 to 204.4 pass.
            var maxResult = MaxKernelSize * min;

            if (Diameter > maxResult)
            {
                return OperationResult.Error($"Diameter has to be equal to or less than {Length.Micrometers(maxResult).AsUnitValue().StringValue}");
            }
            if (Diameter < min)
            {
                return OperationResult.Error($"Diameter has to be at least {Length.Micrometers(min).AsUnitValue().StringValue}");
            }

            // Both ends are inclusive: 0 and 1 are accepted, while 1.01 or -0.1 are rejected.
            if (StrengthPercentage < 0 || StrengthPercentage > 1)
            {
                return OperationResult.Error($"Sensitivity has to be between 0 and 100 %.");
            }
            return OperationResult.Ok();
        }


        #endregion Filter

    }
}

/*
 * Holds the parameters of a bilateral denoising step and checks them against the image's voxel
 * spacing before it runs. The constructor stores a BilateralDenoisingSettings object in m_settings
 * with a diameter of 5 and an intensity range of 10. Both properties read and write that object.
 * Configure rejects a diameter outside what the pixel sizes allow, or an intensity range that is
 * not positive.
 */
using calnera.analysis.core;
using calnera.units;
using System;

namespace calnera.analysis.imageToImage.filters.denoising
{
    public class BilateralDenoisingFilter : ImageToImageFilter
    {
        /// <summary>
        /// Upper bound on the kernel width in pixels; Configure multiplies it by the smallest pixel
        /// size to get the largest allowed diameter.
        /// </summary>
        public const int MaxKernelSize = 255;

        public BilateralDenoisingFilter()
            : base(calnera.processing.ImageToImageIdentifiers.BilateralDenoisingFilterID)
        {
            m_settings = new calnera.processing.settings.BilateralDenoisingSettings
            {
                Diameter = 5,
                IntensityRange = 10
            };
        }

        public double Diameter
        {
            get => (m_settings as calnera.processing.settings.BilateralDenoisingSettings).Diameter;
            set
            {
                // Equal values are ignored, so CleanProcessingPropertiesBuffer runs only when the
                // diameter actually changes.
                if (Diameter != value)
                {
                    (m_settings as calnera.processing.settings.BilateralDenoisingSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double IntensityRange
        {
            get => (m_settings as calnera.processing.settings.BilateralDenoisingSettings).IntensityRange;
            set
            {
                if (IntensityRange != value)
                {
                    (m_settings as calnera.processing.settings.BilateralDenoisingSettings).IntensityRange = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        #region Filter

        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            // Limits use the finest spacing: X and Y always, Z only in 3D. Example: a pixel size
            // of 0.2 x 0.2 x 1.0 in 3D gives min 0.2, so Diameter must lie between 0.2 and 51 (255
            // * 0.2), and the default of 5 passes; limits are printed as micrometers.
            var min = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
            if (runsIn3D)
            {
                min = Math.Min(min, extent.PixelSize.Z);
            }

            var maxResult = MaxKernelSize * min;
            if (Diameter > maxResult)
            {
                return OperationResult.Error($"Diameter has to be equal to or less than {Length.Micrometers(maxResult).AsUnitValue().StringValue}");
            }
            if (Diameter < min)
            {
                return OperationResult.Error($"Diameter has to be at least {Length.Micrometers(min).AsUnitValue().StringValue}");
            }
            if (IntensityRange <= 0)
            {
                return OperationResult.Error($"Sensitivity has to be larger than 0.");
            }
            return OperationResult.Ok();
        }
        #endregion Filter
    }
}

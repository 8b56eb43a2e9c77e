/*
 * Holds the settings of a mean denoising step: one diameter, defaulting to 5. Each change of the
 * diameter clears the cached processing properties. Configure limits the diameter to the range
 * from the smallest relevant pixel size to 255 times that size.
 */
using System;
using calnera.analysis.core;
using calnera.processing;
using calnera.processing.settings;
using static calnera.units.Length;

namespace calnera.analysis.imageToImage.filters.denoising
{
    /// <summary>
    /// Filter for mean-based denoising.
    /// </summary>
    public class MeanDenoisingFilter : ImageToImageFilter
    {
        /// <summary>
        ///  Maximum supported denoising kernel size in x or y dimension along one side
        /// </summary>
        public const int MaxKernelSize = 255;
        
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public MeanDenoisingFilter() : base(ImageToImageIdentifiers.MeanDenoisingFilterID)
        {
            m_settings = new DiameterProcessingSettings { Diameter = 5 };
        }

        /// <summary>
        /// The diameter used for the denoising.
        /// </summary>
        public double Diameter
        {
            get { return (m_settings as DiameterProcessingSettings).Diameter; }
            set
            {
                // An unchanged value skips the cache clearing.
                if (Diameter != value)
                {
                    (m_settings as DiameterProcessingSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <inheritdoc />
        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            var pixSize = extent.PixelSize;
            // In 2D only x and y count; in 3D a smaller z spacing lowers both limits.
            var pixMin = Math.Min(pixSize.X, pixSize.Y);
            if (runsIn3D)
            {
                pixMin = Math.Min(pixMin, pixSize.Z);
            }

            // With pixels of 0.5 x 0.5 x 2.0 in 3D, pixMin is 0.5 and the allowed diameters run
            // from 0.5 to 127.5 micrometers.
            var max = MaxKernelSize * pixMin;
            if (Diameter > max)
            {
                return OperationResult.Error("Diameter has to be equal to or less than " + Micrometers(max).AsUnitValue().StringValue);
            }

            // A diameter below one pixel is rejected, and the limit is shown in micrometers.
            if (Diameter < pixMin)
            {
                return OperationResult.Error("Diameter has to be at least " + Micrometers(pixMin).AsUnitValue().StringValue);
            }

            return OperationResult.Ok();
        }
    }
}

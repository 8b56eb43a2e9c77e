/*
 * Holds the settings of a discrete Gaussian denoising step: one diameter, defaulting to 5, with
 * legacy mode off. Changing the diameter clears the cached processing properties. Configure
 * accepts the diameter only when it lies between the smallest relevant pixel size and 511 times
 * that size.
 */
using System;
using calnera.analysis.core;
using calnera.processing;
using calnera.processing.settings;
using static calnera.units.Length;

namespace calnera.analysis.imageToImage.filters.denoising
{
    /// <summary>
    /// Filter for discrete-gaussian-based denoising.
    /// </summary>
    public class DiscreteGaussianDenoisingFilter : ImageToImageFilter
    {
        /// <summary>
        ///  Maximum supported denoising kernel size in x or y dimension along one side
        /// </summary>
        public const int MaxKernelSize = 511;
        
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public DiscreteGaussianDenoisingFilter() : base(ImageToImageIdentifiers.DiscreteGaussianDenoisingFilterID)
        {
            m_settings = new DiameterLegacyProcessingSettings { Diameter = 5, UseLegacyMode = false };
        }

        /// <summary>
        /// The diameter used for the denoising.
        /// </summary>
        public double Diameter
        {
            get { return (m_settings as DiameterLegacyProcessingSettings).Diameter; }
            set
            {
                // Setting an equal value keeps the cached properties; only a real change clears
                // them.
                if (Diameter != value)
                {
                    (m_settings as DiameterLegacyProcessingSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <inheritdoc />
        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            var pixSize = extent.PixelSize;
            // The smallest pixel edge sets both limits, and z counts only in 3D runs, so a coarse
            // z spacing does not narrow the range in 2D.
            var pixMin = Math.Min(pixSize.X, pixSize.Y);
            if (runsIn3D)
            {
                pixMin = Math.Min(pixMin, pixSize.Z);
            }

            // Pixels of 0.2 x 0.2 x 1.0 in 2D give pixMin 0.2 and allow diameters from 0.2 to
            // 102.2 micrometers.
            var max = MaxKernelSize * pixMin;
            if (Diameter > max)
            {
                return OperationResult.Error("Diameter has to be equal to or less than " + Micrometers(max).AsUnitValue().StringValue);
            }

            // The upper limit is checked first, so a value can fail only one of the two checks per
            // call.
            if (Diameter < pixMin)
            {
                return OperationResult.Error("Diameter has to be at least " + Micrometers(pixMin).AsUnitValue().StringValue);
            }

            return OperationResult.Ok();
        }
    }
}

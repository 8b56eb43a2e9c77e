/*
 * Holds the settings of a particle-enhancement denoising step: a diameter, defaulting to 5, and a
 * strength, stored in the settings as Lambda and defaulting to 1. Changing either value clears the
 * cached processing properties. Configure checks the diameter against the smallest relevant pixel
 * size and 255 times that size, then requires a positive strength.
 */
using System;
using calnera.analysis.core;
using calnera.processing;
using calnera.processing.settings;
using static calnera.units.Length;

namespace calnera.analysis.imageToImage.filters.denoising
{
    /// <summary>
    /// Filter for particle-enhancement denoising.
    /// </summary>
    public class ParticleEnhancementDenoisingFilter : ImageToImageFilter
    {
        /// <summary>
        ///  Maximum supported denoising kernel size in x or y dimension along one side
        /// </summary>
        public const int MaxKernelSize = 255;
        
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public ParticleEnhancementDenoisingFilter() : base(ImageToImageIdentifiers.ParticleEnhancementDenoisingFilterID)
        {
            m_settings = new ParticleEnhancementDenoisingSettings { Diameter = 5, Lambda = 1 };
        }

        /// <summary>
        /// The diameter used for the denoising.
        /// </summary>
        public double Diameter
        {
            get { return (m_settings as ParticleEnhancementDenoisingSettings).Diameter; }
            set
            {
                // Only a real change clears the cached properties.
                if (Diameter != value)
                {
                    (m_settings as ParticleEnhancementDenoisingSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <summary>
        /// The strength used for the denoising.
        /// </summary>
        public double Strength
        {
            // Strength is the public name of the Lambda setting; both read and write the same
            // value.
            get { return (m_settings as ParticleEnhancementDenoisingSettings).Lambda; }
            set
            {
                if (Strength != value)
                {
                    (m_settings as ParticleEnhancementDenoisingSettings).Lambda = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <inheritdoc />
        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            var pixSize = extent.PixelSize;
            // In 3D the z spacing also takes part, so a finer z lowers both diameter limits.
            var pixMin = Math.Min(pixSize.X, pixSize.Y);
            if (runsIn3D)
            {
                pixMin = Math.Min(pixMin, pixSize.Z);
            }

            // With 0.4 x 0.4 pixels in 2D, diameters from 0.4 to 102 micrometers pass.
            var max = MaxKernelSize * pixMin;
            if (Diameter > max)
            {
                return OperationResult.Error("Diameter has to be equal to or less than " + Micrometers(max).AsUnitValue().StringValue);
            }

            if (Diameter < pixMin)
            {
                return OperationResult.Error("Diameter has to be at least " + Micrometers(pixMin).AsUnitValue().StringValue);
            }

            // Zero is rejected as well as negative values, so the default of 1 passes and 0 does
            // not.
            if (Strength <= 0)
            {
                return OperationResult.Error("Strength has to be larger than 0.");
            }

            return OperationResult.Ok();
        }
    }
}

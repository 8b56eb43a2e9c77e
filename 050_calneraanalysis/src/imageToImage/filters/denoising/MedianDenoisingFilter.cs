/*
 * Holds the settings of a median denoising step: a diameter, defaulting to 5, and a rank,
 * defaulting to 0.5. Changing either value clears the cached processing properties. Configure
 * checks the diameter against the pixel size first and the rank second, and returns the first
 * error it finds.
 */
using System;
using calnera.analysis.core;
using calnera.processing;
using calnera.processing.settings;
using static calnera.units.Length;

namespace calnera.analysis.imageToImage.filters.denoising
{
    /// <summary>
    /// Filter for median-based denoising.
    /// </summary>
    public class MedianDenoisingFilter : ImageToImageFilter
    {
        /// <summary>
        ///  Maximum supported denoising kernel size in x or y dimension along one side
        /// </summary>
        public const int MaxKernelSize = 255;
        
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public MedianDenoisingFilter() : base(ImageToImageIdentifiers.MedianDenoisingFilterID)
        {
            m_settings = new MedianDenoisingSettings { Diameter = 5, Rank = 0.5 };
        }

        /// <summary>
        /// The diameter used for the denoising.
        /// </summary>
        public double Diameter
        {
            get { return (m_settings as MedianDenoisingSettings).Diameter; }
            set
            {
                // Only a real change clears the cached properties.
                if (Diameter != value)
                {
                    (m_settings as MedianDenoisingSettings).Diameter = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <summary>
        /// Rank.
        /// </summary>
        public double Rank
        {
            get { return (m_settings as MedianDenoisingSettings).Rank; }
            set
            {
                // Rank is stored as a fraction; the error message in Configure speaks of it in
                // percent.
                if (Rank != value)
                {
                    (m_settings as MedianDenoisingSettings).Rank = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <inheritdoc />
        public override OperationResult Configure(Extent extent, bool runsIn3D)
        {
            var pixSize = extent.PixelSize;
            // The smallest pixel edge sets the diameter limits, and z joins only when running in
            // 3D.
            var pixMin = Math.Min(pixSize.X, pixSize.Y);
            if (runsIn3D)
            {
                pixMin = Math.Min(pixMin, pixSize.Z);
            }

            // With 0.3 x 0.3 pixels in 2D, diameters from 0.3 to 76.5 micrometers pass.
            var max = MaxKernelSize * pixMin;
            if (Diameter > max)
            {
                return OperationResult.Error("Diameter has to be equal to or less than " + Micrometers(max).AsUnitValue().StringValue);
            }

            if (Diameter < pixMin)
            {
                return OperationResult.Error("Diameter has to be at least " + Micrometers(pixMin).AsUnitValue().StringValue);
            }

            // Both ends are allowed: 0 and 1 pass, while -0.1 or 1.2 fail.
            if (Rank < 0 || Rank > 1)
            {
                return OperationResult.Error("Rank has to be between 0 and 100 %.");
            }
            
            return OperationResult.Ok();
        }
    }
}

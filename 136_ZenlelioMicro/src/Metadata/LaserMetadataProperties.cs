namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Type of laser metadata
    /// </summary>
    public class LaserMetadataProperties
    {
        /// <summary>
        /// The values are stored exactly as given, with no range check on wavelength or intensity.
        /// </summary>
        public LaserMetadataProperties(double wavelength, double intensity, bool isPossiblyInaccurate)
        {
            Wavelength = wavelength;
            Intensity = intensity;
            // This flag lets a consumer treat guessed values differently from measured ones.
            IsPossiblyInaccurate = isPossiblyInaccurate;
        }

        /// <summary>
        /// Laser wavelength (nm)
        /// </summary>
        public double Wavelength { get; }

        /// <summary>
        /// Laser intensity (0-100%)
        /// </summary>
        public double Intensity { get; }

        /// <summary>
        /// If the laser metadata is guessed we will mark it as unreliable
        /// </summary>
        public bool IsPossiblyInaccurate { get; }
    }
}

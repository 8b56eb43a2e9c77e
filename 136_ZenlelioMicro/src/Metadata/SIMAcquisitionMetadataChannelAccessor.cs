#pragma warning disable 1591
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Gives access to SIM Acquisition specific channel parameters via the Property names from the XML file.
    /// DimensionChannelMetadata must be valid for SIM Acquisition.
    /// </summary>
    public class SIMAcquisitionMetadataChannelAccessor
    {
        /// <summary>
        /// Every value below also requires a SIM-type acquisition mode. Without one they report as
        /// absent even if stored.
        /// </summary>
        private DimensionChannelMetadata dimensionChannel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SIMAcquisitionMetadataChannelAccessor(DimensionChannelMetadata dimensionChannel)
        {
            this.dimensionChannel = dimensionChannel;
        }

        /// <summary>
        /// Attached DimensionChannel
        /// </summary>
        public DimensionChannelMetadata DimensionChannel
        {
            get { return dimensionChannel; }
        }

        /// <summary>
        /// True if the values contain information about GratingPeriod.
        /// </summary>
        public bool HasGratingPeriod
        {
            get { return !double.IsNaN(GratingPeriod); }
        }

        /// <summary>
        /// The GratingPeriod of the Channel.
        /// </summary>
        public double GratingPeriod
        {
            get
            {
                // HasValue tells an unset grating period apart from a stored one, so only stored
                // values are returned.
                if (IsSIMAcquisition && dimensionChannel.HasSIMSettings && dimensionChannel.SIMSettings.HasValue("GratingPeriod"))
                {
                    return dimensionChannel.SIMSettings.GratingPeriod;
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// True if the values contain information about CameraMode.
        /// </summary>
        public bool HasCameraMode
        {
            get { return !string.IsNullOrEmpty(CameraMode); }
        }

        /// <summary>
        /// The Camera mode of the SIM acquisition.
        /// </summary>
        public string CameraMode
        {
            get
            {
                if (IsSIMAcquisition && dimensionChannel.HasDetectorSettings && dimensionChannel.DetectorSettings.HasCameraProcessingMode)
                {
                    return dimensionChannel.DetectorSettings.CameraProcessingMode;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Determines whether the acquisition mode indicates a SIM acquisition or not.
        /// </summary>
        /// <returns>True in case of a properly defined SIM acquisition.</returns>
        public bool IsSIMAcquisition
        {
            get
            {
                // Aperture correlation counts as SIM for these settings.
                // GetInstrumentAllowBestGuess does not map it to a SIM microscope.
                return dimensionChannel.HasAcquisitionMode
                    && (dimensionChannel.AcquisitionMode == DimensionChannelMetadata.AcquisitionModes.StructuredIllumination
                    || dimensionChannel.AcquisitionMode == DimensionChannelMetadata.AcquisitionModes.ApertureCorrelation);
            }
        }
    }
}
#pragma warning restore 1591

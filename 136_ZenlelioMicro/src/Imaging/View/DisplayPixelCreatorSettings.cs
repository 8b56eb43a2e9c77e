using Zenlelio.Micro.Imaging.Diagnostics;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// Class that parametrizes a display pixel creator.
    /// </summary>
    public class DisplayPixelCreatorSettings
    {
        /// <summary>
        /// The static constructor builds the single instance before any member of this class is
        /// first used.
        /// </summary>
        static DisplayPixelCreatorSettings()
        {
            Instance = new DisplayPixelCreatorSettings();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private DisplayPixelCreatorSettings()
        {
        }
        #region Public Members

        /// <summary>
        /// A singleton instance of the display pixel creator settings.
        /// </summary>
        public static DisplayPixelCreatorSettings Instance { get; }

        /// <summary>
        /// flag whether channel set should be taken into account while rendering.
        /// </summary>
        public bool CheckChannelsAreEmpty { get; set; }

        public bool CheckChannelsAreMissing { get; set; }

        public bool CheckChannelsAreEmptyIfAcquisitionIsRunning(ImageAccessor imageAccessor)
        {
            // The check passes only when an accessor, its container and the AcquisitionRunning
            // flag are all present; a null accessor or container, or a stopped acquisition, gives
            // false.
            if (((ImageDocument)imageAccessor?.Container)?.ImageState.HasFlag("AcquisitionRunning") != true)
                return false;
            // The stored setting only matters while acquisition runs; otherwise the check is
            // always off.
            return CheckChannelsAreEmpty;
        }
        public bool CheckChannelsMissingIfAcquisitionIsRunning(ImageAccessor imageAccessor)
        {
            if (((ImageDocument)imageAccessor?.Container)?.ImageState.HasFlag("AcquisitionRunning") != true)
                return false;
            // As with the empty-channel check, this setting is ignored unless acquisition is
            // running.
            return CheckChannelsAreMissing;
        }
        #endregion
    }
}

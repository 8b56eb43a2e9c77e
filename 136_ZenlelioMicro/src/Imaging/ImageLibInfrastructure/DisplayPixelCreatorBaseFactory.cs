using Zenlelio.Micro.Imaging.View;

namespace Zenlelio.Micro.Imaging.ImageLibInfrastructure
{
    /// <summary>
    /// Quick and dirty.
    /// Build for the current state of the implementation of the background calculation
    /// for paint pipe optimization measurement. No further development is intendet.
    /// </summary>
    class DisplayPixelCreatorBaseFactory : IDisplayPixelCreatorFactory
    {
        /// <summary>
        /// Always returns the default creator, whatever the flavor.
        /// </summary>
        public IDisplayPixelCreator CreateInstance(PerformanceMeasurementConstants.DisplayPixelCreatorFlavor flavor)
        {
            // the flavor parameter is ignored for the current version.
            return new DefaultDisplayPixelCreator(null);
        }
    }
}

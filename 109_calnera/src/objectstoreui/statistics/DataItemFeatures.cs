using calnera.objectstore.features;

namespace calnera.objectstoreui.statistics
{
    /// <summary>
    /// The feature descriptors required to create different plots
    /// </summary>
    /// <remarks>
    /// This helper struct is used to lookup all required feature descriptors,
    /// which are required to create a specific plot.
    /// </remarks>
    internal struct DataItemFeatures
    {
        /// <summary>
        /// Feature descriptor for the X axis
        /// </summary>
        public IFeatureDescriptor<IFeature> XDescriptor;

        /// <summary>
        /// Index to the feature item with the features descriptor for X axis
        /// </summary>
        public int XIndex;

        /// <summary>
        /// Feature descriptor for the Y axis
        /// </summary>
        public IFeatureDescriptor<IFeature> YDescriptor;

        /// <summary>
        /// Index to the feature item with the features descriptor for Y axis
        /// </summary>
        public int YIndex;
    }
}

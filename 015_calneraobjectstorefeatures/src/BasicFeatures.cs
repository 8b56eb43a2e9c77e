using calnera.objectstore.analysis;
using calnera.objectstore.geometry;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Provides methods for registering basic features.
    /// </summary>
    public static class BasicFeatures
    {
        /// <summary>
        /// Registers all descriptors of the basic feature library.
        /// </summary>
        /// <param name="featureRegistry">FeatureRegistry where descriptors are registered.</param>
        public static void RegisterAll(FeatureRegistry featureRegistry)
        {
            // Both descriptors are registered through the same registry call, and their ids come
            // from FeatureIds.
            var geometryDescriptor = new ObjectTypeFeatureDescriptor();
            featureRegistry.RegisterFeature(geometryDescriptor);

            var tagsDescriptor = new TagsFeatureDescriptor();
            featureRegistry.RegisterFeature(tagsDescriptor);
        }
    }
}

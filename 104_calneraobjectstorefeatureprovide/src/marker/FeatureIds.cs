/*
 * Holds the multi-marker count identifier, the same string as
 * MultiMarkerCountFeatureDescriptor.ID.
 */
namespace calnera.objectstore.featureprovider.marker
{
    public class FeatureIds
    {
        public const string MultiMarkerCount = "calnera.analysis.features.multi-marker-count";
    }
}

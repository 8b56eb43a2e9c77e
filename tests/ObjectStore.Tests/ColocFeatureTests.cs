using calnera.objectstore.featureprovider.coloc;
using calnera.objectstore.features;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// The compartment operation's output features: a stored "distance" and "overlap" feature,
    /// each a value plus the id of the nearest/overlapping object.
    /// </summary>
    public class ColocFeatureTests
    {
        [Fact]
        public void DistanceAndOverlapFeaturesAreRegisteredOnceAndKnownByTheirValues()
        {
            var registry = FeatureTests.Registry();

            var distance = DistanceFeature.CreateFeature("test.coloc.distance", "Distance to nuclei");
            Assert.Same(distance, registry.GetFeatureDescriptor("test.coloc.distance"));
            // A second run of the operation finds the feature already there and keeps it.
            Assert.Same(distance, DistanceFeature.CreateFeature("test.coloc.distance", "Another name"));
            Assert.Equal(ValueDataType.Id, distance.GetValueType(DistanceFeature.ValueIndex_Id));
            Assert.True(DistanceFeature.IsDistanceFeature(distance));

            var overlap = OverlapFeature.CreateFeature("test.coloc.overlap", "Overlap with nuclei");
            Assert.True(OverlapFeature.IsOverlapFeature(overlap));
            Assert.False(DistanceFeature.IsDistanceFeature(overlap));
            Assert.False(OverlapFeature.IsOverlapFeature(distance));

            // An id already used by a built-in feature is not turned into a distance feature.
            Assert.Null(DistanceFeature.CreateFeature(NameFeatureDescriptor.ID, "Name"));
            Assert.False(DistanceFeature.IsDistanceFeature(registry.GetFeatureDescriptor(NameFeatureDescriptor.ID)));
        }
    }
}

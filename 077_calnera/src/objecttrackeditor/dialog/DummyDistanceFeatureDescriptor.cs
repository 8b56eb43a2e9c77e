/*
 * Describes DummyDistanceFeature under a fixed id with the display name "Distance".
 */
using calnera.objectstore;
using calnera.objectstore.features;
using System.Threading;

namespace calnera.objecttrackeditor.dialog
{
    public class DummyDistanceFeatureDescriptor : FeatureDescriptor<DummyDistanceFeature>
    {
        public DummyDistanceFeatureDescriptor() :
            base(id: "calnera.dummy.distance-feature", name: "Distance")
        {
        }

        public override DummyDistanceFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken monitor)
        {
            // Returns null for every object id and ignores the context and token, so no feature
            // instance is ever built here.
            return null;
        }

        public override ObjectParts GetRequiredParts()
        {
            // The enum's zero value, so no object parts are requested.
            return 0;
        }
    }
}

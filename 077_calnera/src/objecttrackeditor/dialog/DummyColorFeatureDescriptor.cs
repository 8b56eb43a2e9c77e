/*
 * Describes DummyColorFeature under a fixed id with an empty display name.
 */
using calnera.objectstore;
using calnera.objectstore.features;
using System.Threading;

namespace calnera.objecttrackeditor.dialog
{
    public class DummyColorFeatureDescriptor : FeatureDescriptor<DummyColorFeature>
    {
        public DummyColorFeatureDescriptor() :
            base(id: "calnera.dummy.color-feature", name: string.Empty)
        {
        }

        public override DummyColorFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken monitor)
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

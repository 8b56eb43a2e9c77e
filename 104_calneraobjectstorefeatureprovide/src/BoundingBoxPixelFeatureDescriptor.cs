/*
 * Copies a stored object's six bounds values unchanged into a BoundingBoxPixelFeature, with no
 * offset or scaling; an unknown id yields null, and only the Bounds part is requested.
 */
using calnera.objectstore.features;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class BoundingBoxPixelFeatureDescriptor : FeatureDescriptor<BoundingBoxPixelFeature>
{
    public const string ID = "calnera.analysis.features.bounding-rect";

    public BoundingBoxPixelFeatureDescriptor()
        : base(ID, "Bounding Box (Pixel)")
    {
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Bounds;
    }

    public override BoundingBoxPixelFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
        {
            return null;
        }

        var bounds = storageObject.Bounds;

        // X2, Y2 and Z2 are passed through as stored, without the +1 that the world-space
        // descriptors add before scaling.
        return new BoundingBoxPixelFeature()
        {
            X1 = bounds.X1,
            X2 = bounds.X2,
            Y1 = bounds.Y1,
            Y2 = bounds.Y2,
            Z1 = bounds.Z1,
            Z2 = bounds.Z2,
        };
    }
}

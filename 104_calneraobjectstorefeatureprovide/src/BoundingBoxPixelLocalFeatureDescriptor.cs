/*
 * Produces pixel bounding boxes relative to the image offset the context reports for the object: X
 * and Y have the offset subtracted, while Z is copied as stored. A missing object gives null, and
 * the descriptor is placed in the Advanced category.
 */
using calnera.objectstore.features;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class BoundingBoxPixelLocalFeatureDescriptor : FeatureDescriptor<BoundingBoxPixelFeature>
{
    public const string ID = "calnera.analysis.features.bounding-box-pixel-local";

    public BoundingBoxPixelLocalFeatureDescriptor()
        : base(ID, "Bounding Box (Local, Pixel)")
    {
        Categories = ["Advanced"];
    }

    public override BoundingBoxPixelFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
        {
            return null;
        }

        var bounds = storageObject.Bounds;
        // With a stored X1 of 120 and an offset X of 100, the reported X1 is 20; no offset is
        // applied to Z.
        var imageOffset = context.GetImageOffset(storageObject);

        return new BoundingBoxPixelFeature()
        {
            X1 = bounds.X1 - imageOffset.X,
            X2 = bounds.X2 - imageOffset.X,
            Y1 = bounds.Y1 - imageOffset.Y,
            Y2 = bounds.Y2 - imageOffset.Y,
            Z1 = bounds.Z1,
            Z2 = bounds.Z2,
        };
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Bounds | ObjectParts.ImageInformation;
    }
}

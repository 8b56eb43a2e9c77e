/*
 * Converts an object's pixel bounds into world-space BoundingBoxWorldFeature values by multiplying
 * each axis by the context's pixel size for that axis. Lower edges are scaled directly, while
 * upper edges first gain one pixel so the box covers the whole last pixel. An unknown object id
 * returns null.
 */
using calnera.objectstore.features;
using calnera.units;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class BoundingBoxWorldFeatureDescriptor : FeatureDescriptor<BoundingBoxWorldFeature>
{
    public const string ID = "calnera.analysis.features.trail-bounding-rect";

    public BoundingBoxWorldFeatureDescriptor()
        : base(ID, "Bounding Box")
    {
    }

    public override BoundingBoxWorldFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
        {
            return null;
        }

        var bounds = storageObject.Bounds;
        var pixelSize = context.GetPixelSize(storageObject); // in um/px
        var spatialFactor_X = Length.Micrometers(pixelSize.X).Value;
        var spatialFactor_Y = Length.Micrometers(pixelSize.Y).Value;
        var spatialFactor_Z = Length.Micrometers(pixelSize.Z).Value;

        return new BoundingBoxWorldFeature()
        {
            X1 = bounds.X1 * spatialFactor_X,
            X2 = (bounds.X2 + 1) * spatialFactor_X, // using px coordinates need to convert to world units
            Y1 = bounds.Y1 * spatialFactor_Y,
            Y2 = (bounds.Y2 + 1) * spatialFactor_Y,
            Z1 = bounds.Z1 * spatialFactor_Z,
            Z2 = (bounds.Z2 + 1) * spatialFactor_Z,
        };
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Bounds
                | ObjectParts.ImageInformation;
    }
}

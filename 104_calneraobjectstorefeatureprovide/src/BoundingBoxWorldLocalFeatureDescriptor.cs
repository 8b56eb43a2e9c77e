/*
 * Gives the world-space bounding box relative to the image offset: the offset is removed from the
 * X and Y bounds before they are scaled by pixel size, while Z is scaled from its stored value.
 * Upper edges add one pixel before scaling, as in the non-local world box. An unknown id returns
 * null, and the descriptor is listed under Advanced.
 */
using calnera.objectstore.features;
using calnera.units;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class BoundingBoxWorldLocalFeatureDescriptor : FeatureDescriptor<BoundingBoxWorldFeature>
{
    public const string ID = "calnera.analysis.features.bounding-box-world-local";

    public BoundingBoxWorldLocalFeatureDescriptor()
        : base(ID, "Bounding Box (Local)")
    {
        Categories = ["Advanced"];
    }

    public override BoundingBoxWorldFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
        {
            return null;
        }

        var bounds = storageObject.Bounds;
        var pixelSize = context.GetPixelSize(storageObject);
        var spatialFactor_X = Length.Micrometers(pixelSize.X).Value;
        var spatialFactor_Y = Length.Micrometers(pixelSize.Y).Value;
        var spatialFactor_Z = Length.Micrometers(pixelSize.Z).Value;

        var imageOffset = context.GetImageOffset(storageObject);

        return new BoundingBoxWorldFeature()
        {
            X1 = (bounds.X1 - imageOffset.X) * spatialFactor_X, // using px coordinates need to convert to world units
            X2 = (bounds.X2 + 1 - imageOffset.X) * spatialFactor_X,
            Y1 = (bounds.Y1 - imageOffset.Y) * spatialFactor_Y,
            Y2 = (bounds.Y2 + 1 - imageOffset.Y) * spatialFactor_Y,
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

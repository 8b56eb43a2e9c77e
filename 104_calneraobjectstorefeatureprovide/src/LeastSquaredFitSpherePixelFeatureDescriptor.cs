/*
 * Computes a least-squares sphere fit for a segment object and reports it in pixel coordinates.
 * CreateInstance fills inclusions in the segment's region mask and passes the filled mask, with
 * the default pixel size, to the shared fit routine of LeastSquaredFitSphereFeatureDescriptor. It
 * then shifts the resulting centre by half a pixel on each axis.
 */
using System.Threading;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

public class LeastSquaredFitSpherePixelFeatureDescriptor : FeatureDescriptor<LeastSquaredFitSpherePixelFeature>
{
    public const string ID = "calnera.analysis.features.least-squared-fit-sphere-pixel";

    public LeastSquaredFitSpherePixelFeatureDescriptor()
        : base(ID, "Least Squared Fit Sphere (Pixel)")
    {
        Categories = ["Advanced"];
    }

    public override string Group => "Segments";
    
    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Geometry;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
        if (objectTypeID == (byte)ObjectTypes.Segment)
        {
            return true;
        }
        return false;
    }

    public override LeastSquaredFitSpherePixelFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // The as cast yields null for any object that is not a segment; such objects, like
        // segments with no geometry, produce no feature.
        var segmentObject = context.GetObject(objectId) as SegmentObject;

        if (null == segmentObject)
            return null;

        if (segmentObject.Geometries.Count == 0)
            return null;

        var fullRegionMask = segmentObject.GetRegionMask().FillInclusions(false, token);

        var pixelSize  = PixelSize.Default;

        var feature = LeastSquaredFitSphereFeatureDescriptor.CalculateFeature(fullRegionMask, pixelSize, token);

        // Only the centre is shifted: a fitted centre at (10.5, 4.5, 2.5) becomes (10, 4, 2),
        // while the radius passes through unchanged.
        return new LeastSquaredFitSpherePixelFeature
               {
                   X = feature.X - 0.5,
                   Y = feature.Y - 0.5,
                   Z = feature.Z - 0.5,
                   Radius = feature.Radius
               };
    }
}

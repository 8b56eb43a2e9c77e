/*
 * Offers the least-squares circle fit in unitless values. It runs the shared CalculateFeature in
 * unique-outline mode with PixelSize.Default instead of the context's pixel size. Non-segment
 * objects and segments without geometries give null, and the mask is Z-projected with inclusions
 * filled before fitting. The feature is listed under the Advanced category and needs only the
 * contour part.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider
{
    public class LeastSquaredFitCirclePixelFeatureDescriptor : FeatureDescriptor<LeastSquaredFitCirclePixelFeature>
    {
        public const string ID = "calnera.analysis.features.least-squared-fit-circle-pixel";

        public LeastSquaredFitCirclePixelFeatureDescriptor() : base(ID, "Least Squared Fit Circle (Pixel)")
        {
            Categories = ["Advanced"];
        }

        public override string? Group => "Segments";
        public override ObjectParts GetRequiredParts() => ObjectParts.Contour;

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == (byte)ObjectTypes.Segment)
            {
                return true;
            }

            return false;
        }

        public override LeastSquaredFitCirclePixelFeature? CreateInstance(IFeatureContext context,
            long objectId,
            CancellationToken token)
        {
            if (context.GetObject(objectId) is not SegmentObject segment)
            {
                return null;
            }

            if (segment.Geometries.Count == 0)
            {
                return null;
            }

            objectstore.regionmask.RegionMask mask = segment.GetRegionMask().ZProjection().FillInclusions();
            PixelSize pixelSize = PixelSize.Default;

            LeastSquaredFitCircleFeature algoRes = LeastSquaredFitCircleFeatureDescriptor.CalculateFeature(mask, pixelSize, PointsToConsider.UniqueOutline, token);

            // The fitted points lie on pixel corners at x + 1 and y + 1. Only the center is
            // shifted by a half; the radius stays as fitted, since a translation does not change
            // distances.
            return new LeastSquaredFitCirclePixelFeature
            {
                X = algoRes.X - 0.5, // contour of pixel is border of cell, so we substract half
                Y = algoRes.Y - 0.5,
                Radius = algoRes.Radius
            };
        }
    }
}

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using calnera.units;
using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

/// <summary>
/// This features implements max feret length
/// </summary>
public class FeretMaxFeatureDescriptor : FeatureDescriptor<Oriented3DBoundingBoxFeature>, ICachableFeatureDescriptor<Oriented3DBoundingBoxFeature>
{
    #region Constants
    /// <summary>Feature ID</summary>
    public const string ID = "calnera.analysis.features.feret.max";

    /// <summary>Feature Name</summary>
    public const string FeatureName = "Max Feret";

    /// <summary>
    /// Stored as the first byte of every cache value; bump it whenever the field list or order
    /// changes so that older cached bytes are rejected.
    /// </summary>
    private const byte CurrentVersion = 1;

    /// <summary>
    /// One version byte plus nine doubles, 73 bytes in all; this must stay in step with the write
    /// in CalculateCacheValue and the reads in CreateFeatureFromCacheValue.
    /// </summary>
    private const int ResultSize =
        1 // Version
        + 8 // ShortSide
        + 8 // MiddleSide
        + 8 // LongSide
        + 8 // AngleXY
        + 8 // AngleXZ
        + 8 // AngleYZ
        + 8 // CenterX
        + 8 // CenterY
        + 8 // CenterZ
        ;
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="FeretMaxFeatureDescriptor" /> class.
    /// </summary>
    public FeretMaxFeatureDescriptor()
        : base(ID, FeatureName)
    {
    }
    #endregion


    #region IFeatureDescriptor implementation
    /// <summary>Feature Group</summary>
    public override string Group => FeatureDescriptorGroup.Segments;
    #endregion

    #region IFeatureDescriptor implementation

#pragma warning disable NX9998
    /// <summary>Whether the feature depends on the pixel size</summary>
    public bool PixelSizeBased => true;
#pragma warning restore NX9998

    /// <summary>Whether this feature is supported for the passed object type id.</summary>
    /// <param name="objectTypeID">Object type id of object to ask.</param>
    /// <returns>A value indicating whether this feature is supported.</returns>
    public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == (byte)KnownObjectType.Voxel ? true : false;

    /// <summary>Which parts of feature container are required to calculate features of this feature descriptor. This allows optimization to not calculate BBox, Center of mass, pixel and voxel count if not needed, for examples.</summary>
    /// <returns>The feature container parts, which are required for calculation of this feature (ie. ObjectParts.Statistic).</returns>
    public override ObjectParts GetRequiredParts() => ObjectParts.Geometries | ObjectParts.Statistic;

    /// <summary>Creates a new feature instance.</summary>
    /// <param name="context">Feature context, which can access the object data.</param>
    /// <param name="objectId">Id of analysis object to access.</param>
    /// <param name="token">Cancellation token, which should be checked for cancelation, if calculation is time consuming.</param>
    /// <returns>Calculated feature instance or null in case of any error.</returns>
    public override Oriented3DBoundingBoxFeature CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        // Goes through the shared cache, which either decodes stored bytes or calls
        // CalculateCacheValue.
        return FeatureCache.Instance.GetFeature<Oriented3DBoundingBoxFeature>(this, objectId, context, token);
    }
    #endregion

    #region ICachableFeatureDescriptor implementation
    /// <summary>Calculates the cache value.</summary>
    /// <param name="context">The feature context.</param>
    /// <param name="storageObject">The object.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The calculate cache value or null.</returns>
    public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, System.Threading.CancellationToken token)
    {
        Oriented3DBoundingBoxFeature? feature = CalculateFeature(context, storageObject.Id, token);
        if (feature == null)
            return null;

        // The argument order defines the cache layout and must match the initializer order used
        // when reading.
        return utils.ValueConverter.GetBytes(CurrentVersion, feature.ShortSide, feature.MiddleSide, feature.LongSide,
            feature.AngleXY, feature.AngleXZ, feature.AngleYZ, feature.CenterX, feature.CenterY, feature.CenterZ);
    }

    /// <summary>Creates the feature from cached value.</summary>
    /// <param name="context">The context.</param>
    /// <param name="objectId">Object id.</param>
    /// <param name="cacheValue">The cache value.</param>
    /// <returns></returns>
    public Oriented3DBoundingBoxFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
    {
        // A version or size mismatch makes the extractor invalid, and the cached value is then
        // ignored.
        utils.ValueExtractor value = new(cacheValue, CurrentVersion, ResultSize);
        if (!value.IsValid)
            return null;

        // Values are read in sequence, so the order of the member assignments is significant.
        return new Oriented3DBoundingBoxFeature
        {
            ShortSide = value.GetDouble(),
            MiddleSide = value.GetDouble(),
            LongSide = value.GetDouble(),
            AngleXY = value.GetDouble(),
            AngleXZ = value.GetDouble(),
            AngleYZ = value.GetDouble(),
            CenterX = value.GetDouble(),
            CenterY = value.GetDouble(),
            CenterZ = value.GetDouble(),
        };
    }

    /// <summary>Internal method to calculate the feature, without using a cache.</summary>
    /// <param name="context">Feature context, which can access the object data.</param>
    /// <param name="objectId">Id of analysis object to access.</param>
    /// <param name="token">Cancellation token, which should be checked for cancelation, if calculation is time consuming.</param>
    /// <returns>Calculated object instance or null in case of any error.</returns>
    public Oriented3DBoundingBoxFeature? CalculateFeature(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
            return null;

        // Only plain voxel objects are measured; every other type id gives null.
        if (storageObject.NumericTypeId is not (byte)KnownObjectType.Voxel)
            return null;

        var geometryCollection = storageObject.Geometries;
        if (geometryCollection.Count == 0)
            return null;

        // Uses the calibrated pixel size, so lengths come out in physical units, unlike the Z
        // projection pixel feature.
        var pixelSize = context.GetPixelSize(storageObject);
        // Any failure, including cancellation, returns null, so nothing is cached for this call.
        if (!CalculateFeret(storageObject.GetRegionMask(), pixelSize, out var center, out var vectors, token))
            return null;

        return Oriented3DBoundingBoxFeatureDescriptor.CreateVectorBasedFeature(center, vectors);
    }

    /// <summary>
    /// Builds the max Feret box: the longest hull chord sets the first axis, then the hull is
    /// projected onto the perpendicular plane. Returns false on an empty hull or on cancellation.
    /// </summary>
    internal static bool CalculateFeret(RegionMask3D mask, ImageAbstraction.PixelSize pixelSize, out Point3D center,
        out Vector3D[] vectors, System.Threading.CancellationToken token)
    {
        center = default;
        // Keeps the out values defined on every early return.
        vectors = Array.Empty<Vector3D>();

        // calculate convex hull
        var convexHull = mask.GetConvexHull(new[] { pixelSize.X, pixelSize.Y, pixelSize.Z }, token);
        // A null or empty hull has no extent to measure.
        if (convexHull == null || convexHull.Points.Count == 0)
            return false;

        // fing maximum feret length
        double maxFeretLength = double.NegativeInfinity;
        int maxFeretIndex1 = -1;
        int maxFeretIndex2 = -1;
        // Brute-force comparison of all point pairs, O(n²) in the hull point count. Squared
        // distances are compared to avoid square roots; the order is the same.
        for (int t = 0; t < convexHull.Points.Count; t++)
        {
            // Checked once per outer iteration, since the inner loop can be long for large hulls.
            if (token.IsCancellationRequested)
                return false;

            Point3D point1 = convexHull.Points[t];
            for (int x = t + 1; x < convexHull.Points.Count; x++)
            {
                Point3D point2 = convexHull.Points[x];
                double feretLength = (point1 - point2).SquaredLength;
                // Strictly greater keeps the first pair found among equal lengths.
                if (feretLength > maxFeretLength)
                {
                    maxFeretLength = feretLength;
                    maxFeretIndex1 = t;
                    maxFeretIndex2 = x;
                }
            }
        }

        // Still negative infinity only when no pair was compared, that is, when the hull has a
        // single point; the indices are then -1.
        if (maxFeretLength < 0)
            return false;

        // project along the direction of the maximum feret
        Vector3D projectionAdditional = convexHull.Points[maxFeretIndex1] - convexHull.Points[maxFeretIndex2];

        CalculateFeret(convexHull, projectionAdditional, FeretProjectionZFeatureDescriptor.CalculateMaxFeret, out center, out vectors, token);
        return true;
    }

    /// <summary>
    /// The delegate picks which 2D Feret is measured in the projection plane. The returned vectors
    /// are the box edges: two in the plane, scaled by the Feret lengths, and the third along the
    /// projection axis.
    /// </summary>
    internal static void CalculateFeret(ConvexHull3D convexHull, Vector3D projection, Func<ConvexHull2D, Feret> CalculateFeret, out Point3D center, out Vector3D[] vectors, System.Threading.CancellationToken token)
    {
        // A zero-length projection vector has no defined direction; the single-point case is
        // excluded by the caller.
        var vector3D = projection.UnitVector;

        // Create some perpendicular vectors ...
        Vector3D up = Math.Abs(Vector3D.ScalarProduct(vector3D, Vector3D.Right)) > 0.9 ? Vector3D.Up : Vector3D.Right;

        Vector3D perpendicular1 = Vector3D.CrossProduct(vector3D, up).UnitVector;
        // Re-orthogonalises up, giving up, perpendicular1 and vector3D as an orthonormal frame.
        up = Vector3D.CrossProduct(perpendicular1, vector3D).UnitVector;

        // project onto plane defined by vectors a and b
        double maxValue = double.PositiveInfinity;
        double minValue = double.NegativeInfinity;
        var projectedPoints = new List<Point2D>();
        foreach (var point in convexHull.Points)
        {
            // The 2D X coordinate is along up and Y is along perpendicular1; the center and
            // vectors below depend on this pairing.
            double upValue = Vector3D.ScalarProduct(point, up);
            double rightValue = Vector3D.ScalarProduct(point, perpendicular1);
            projectedPoints.Add(new Point2D(upValue, rightValue));

            double projectedValue = Vector3D.ScalarProduct(point, vector3D);

            if (projectedValue < maxValue)
                maxValue = projectedValue;
            if (projectedValue > minValue)
                minValue = projectedValue;
        }

        // calculte feret
        var projectedConvexHull = ConvexHull2D.FromPoints(projectedPoints.ToArray());

        // The 2D Feret is measured in the (up, perpendicular1) coordinates; its center and angle
        // refer to that plane.
        var maxFeret = CalculateFeret(projectedConvexHull);

        // Center equals the midpoint along the axis plus the 2D Feret center mapped back to 3D.
        // For example, an axis range from 2 to 10 gives 6 along the axis.
        center = ((Point3D.Zero + (vector3D * (((minValue - maxValue) / 2) + maxValue))) + (up * maxFeret.CenterX)) + (perpendicular1 * maxFeret.CenterY);
        var cosAngle = Math.Cos(maxFeret.Angle);
        var sinAngle = Math.Sin(maxFeret.Angle);
        // The edge vectors are the Feret rotated by its angle in the plane, then the axial extent.
        // Their lengths are LengthPerpendicular, Length and the axial span respectively.
        vectors = new[]
        {
            maxFeret.LengthPerpendicular * ((sinAngle * up) + (cosAngle * perpendicular1)),
            maxFeret.Length * ((cosAngle * up) + (-sinAngle * perpendicular1)),
            (minValue - maxValue) * vector3D
        };
    }
    #endregion
}

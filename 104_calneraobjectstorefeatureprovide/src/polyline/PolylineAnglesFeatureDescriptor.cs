/*
 * Computes the angle at each interior point of a polyline whose object has numeric type 90 and
 * whose first geometry is a Line3DGeometry. Each angle is taken between the incoming and outgoing
 * segment vectors, both scaled per axis by the object's pixel size. Unsupported or missing objects
 * yield null, and lines with fewer than three points yield an empty array.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point3D = calnera.objectstore.geometry.Point3D;

namespace calnera.objectstore.featureprovider.polyline;

/// <summary>
/// Descriptor for the <see cref="PolylineAnglesFeature"/>.
/// </summary>
public class PolylineAnglesFeatureDescriptor : FeatureDescriptor<PolylineAnglesFeature>
{
    /// <summary>
    /// The id of the feature
    /// </summary>
    public new const string ID = FeatureIds.PolylineAngles;

    /// <summary>
    /// Creates a new instance of the <see cref="PolylineAnglesFeatureDescriptor"/> class.
    /// </summary>
    /// <remarks>
    /// The description is initialized to an empty string.
    /// </remarks>
    public PolylineAnglesFeatureDescriptor()
        : base(FeatureIds.PolylineAngles, "Angles") { }

    /// <inheritdoc />
    public override string Group => "Polyline";

    /// <inheritdoc />
    public override PolylineAnglesFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        StorageObject? storageObject = context.GetObject(objectId);
        // The return type is non-nullable, yet callers get null here for missing objects and for
        // objects not of type 90.
        if (storageObject == null || storageObject.NumericTypeId != 90)
        {
            return null!;
        }

        if (storageObject.Geometries.FirstOrDefault() is not Line3DGeometry geometry)
        {
            return null!;
        }

        List<Point3D> line = geometry.Line;
        // Two points have no interior vertex, so the result is an empty array rather than null.
        if (line.Count < 3)
        {
            return new PolylineAnglesFeature()
            {
                AnglesValues = []
            };
        }

        // Scaling each axis by the pixel size makes the angles reflect physical space when the
        // pixel size differs per axis.
        ImageAbstraction.PixelSize pixelSize = context.GetPixelSize(storageObject);
        var radianToDegree = 180.0 / Math.PI;

        var angles = new List<double>();
        // A line of n points yields n-2 angles, one for each point that has both a predecessor and
        // a successor.
        for (int i = 1; i < line.Count - 1; ++i)
        {
            Point3D point0 = line[i - 1];
            Point3D point1 = line[i];
            Point3D point2 = line[i + 1];

            Vector3D v0 = new()
            {
                X = (point1.X - point0.X) * pixelSize.X,
                Y = (point1.Y - point0.Y) * pixelSize.Y,
                Z = (point1.Z - point0.Z) * pixelSize.Z
            };
            Vector3D v1 = new()
            {
                X = (point2.X - point1.X) * pixelSize.X,
                Y = (point2.Y - point1.Y) * pixelSize.Y,
                Z = (point2.Z - point1.Z) * pixelSize.Z
            };

            var scalarProduct = Vector3D.ScalarProduct(v0, v1);
            // If two consecutive points coincide, this product is 0, the quotient is NaN, and
            // Clamp and Acos pass it through, so that angle is NaN.
            var length = v0.Length * v1.Length;
            // Clamp keeps rounding from pushing the cosine past ±1, which would make Acos return
            // NaN. For v0=(1,0,0) and v1=(0,1,0), the cosine is 0 and the angle is 90. Collinear
            // segments in the same direction give 0.
            var angleDegree = (float)(Math.Acos(Math.Clamp(scalarProduct / length, -1.0, 1.0)) * radianToDegree);

            angles.Add(angleDegree);
        }

        return new PolylineAnglesFeature()
        {
            AnglesValues = [.. angles]
        };
    }

    /// <inheritdoc />
    public override ObjectParts GetRequiredParts() => ObjectParts.All;

    /// <inheritdoc />
    public override bool IsObjectSupported(byte objectTypeID)                   // Line3D == 90
    {
        // This must accept the same type id that CreateInstance checks against NumericTypeId.
        return objectTypeID switch
        {
            90 => true,
            _ => false
        };
    }
}

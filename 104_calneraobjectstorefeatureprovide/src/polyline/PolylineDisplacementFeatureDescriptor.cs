/*
 * Computes the start-to-end offset of a polyline object of type 90 along each axis, scaled by the
 * pixel size. Only the first and last points matter, and intermediate points are ignored. The
 * total distance is derived by the feature record from X, Y and Z.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.units;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.featureprovider.polyline;

/// <summary>
/// Descriptor for the <see cref="PolylineDisplacementFeature"/>.
/// </summary>
public class PolylineDisplacementFeatureDescriptor : FeatureDescriptor<PolylineDisplacementFeature>
{
    /// <summary>
    /// The id of the feature
    /// </summary>
    public new const string ID = FeatureIds.PolylineDisplacement;

    /// <summary>
    /// Creates a new instance of the <see cref="PolylineDisplacementFeatureDescriptor"/> class.
    /// </summary>
    /// <remarks>
    /// The description is initialized to an empty string.
    /// </remarks>
    public PolylineDisplacementFeatureDescriptor()
        : base(FeatureIds.PolylineDisplacement, "Polyline Displacement") { }

    /// <inheritdoc />
    public override string Group => "Polyline";

    /// <inheritdoc />
    public override PolylineDisplacementFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        StorageObject? storageObject = context.GetObject(objectId);
        // Missing objects and objects of other types yield null despite the non-nullable return
        // type.
        if (storageObject == null || storageObject.NumericTypeId != 90)
        {
            return null!;
        }

        if (storageObject.Geometries.FirstOrDefault() is not Line3DGeometry geometry)
        {
            return null!;
        }

        List<Point3D> line = geometry.Line;
        // An empty line gives zero displacement. A single point also gives zero, because its first
        // and last points coincide.
        if (line.Count == 0)
        {
            return new PolylineDisplacementFeature()
            {
                X = 0.0,
                Y = 0.0,
                Z = 0.0
            };
        }

        var firstPoint = line[0];
        var lastPoint = line[line.Count - 1];

        // For a first point (2,3,0) and a last point (5,7,0), the offsets are (3,4,0). With a
        // pixel size of 1, Total becomes 5.
        var displacementX = lastPoint.X - firstPoint.X;
        var displacementY = lastPoint.Y - firstPoint.Y;
        var displacementZ = lastPoint.Z - firstPoint.Z;

        var pixelSize = context.GetPixelSize(storageObject);

        // The pixel-scaled offsets are treated as micrometers, and each Length's Value is what
        // gets stored.
        Length dx = Length.Micrometers(displacementX * pixelSize.X);
        Length dy = Length.Micrometers(displacementY * pixelSize.Y);
        Length dz = Length.Micrometers(displacementZ * pixelSize.Z);

        return new PolylineDisplacementFeature()
        {
            X = dx.Value,
            Y = dy.Value,
            Z = dz.Value,
        };
    }

    /// <inheritdoc />
    public override bool IsObjectSupported(byte objectTypeID)                   // Line3D == 90
    {
        // This must accept the same type id that CreateInstance checks against NumericTypeId.
        return objectTypeID switch
        {
            90      => true,
            _      => false
        };
    }

    /// <inheritdoc />
    public override ObjectParts GetRequiredParts() => ObjectParts.All;
}

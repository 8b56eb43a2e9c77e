/*
 * Describes a shape as an axis-aligned box with point and single-plane flags, plus polygons
 * grouped into Z slices, each slice's Z range read from its first polygon. GetIndex maps a Z value
 * to a slice and expects the slices to be ordered by Z, and GetPolygonsOrderedByDistance walks the
 * slices outward from that one.
 */
using calnera.objectstore.math;

#nullable enable

namespace calnera.analysisoperations.distance.details;

class DistanceGeometry
{
    public required double X1 { get; init; }
    public required double X2 { get; init; }
    public required double Y1 { get; init; }
    public required double Y2 { get; init; }
    public required double Z1 { get; init; }
    public required double Z2 { get; init; }
    public required bool IsPoint { get; init; }
    public required bool IsSinglePlane { get; init; }

    public DistancePolygon[][] Polygons { get; init; } = [];

    public IEnumerable<DistancePolygon> PolygonsFlattened => Polygons.SelectMany(polys => polys);

    public Point3D AsPoint => new(X1, Y1, Z1);

    public int GetIndex(double z)
    {
        // IMPORTANT Z coordinates can be between Z1 and Z2 values!
        if (z < Z1 || Z2 < z || Polygons.Length == 0)
        {
            return -1;
        }

        // The estimate scales z over the box height and is then corrected against the slice's own
        // Z1 and Z2, so every slice needs at least one polygon at [0]; only the last slice also
        // accepts z equal to its Z2.
        var index = (int)Math.Round((z - Z1) / (Z2 - Z1) * Polygons.Length);
        index = Math.Clamp(index, 0, Polygons.Length - 1);

        // Adjust in case of discretization problems
        if(z < Polygons[index][0].Z1)
        {
            for (var n = index; n >= 0; n--)
            {
                if (z < Polygons[n][0].Z1)
                    continue;
                if(z < Polygons[n][0].Z2)
                    return n;
                else
                    break;
            }
        }
        else if(z >= Polygons[index][0].Z2)
        {
            for (var n = index; n < Polygons.Length; n++)
            {
                var isLast = n == Polygons.Length - 1;
                if (isLast ? z > Polygons[n][0].Z2 : z >= Polygons[n][0].Z2)
                    continue;

                if (z < Polygons[n][0].Z1)
                    break;
                else
                    return n;
            }
        }
        else
        {
            return index;
        }

        return -1;
    }
    /// <summary>
    /// Alternates one slice below and one above the start, so five slices starting at index 2 give
    /// 2, 1, 3, 0, 4; z at or above the box starts at the last slice and walks down, and z below it
    /// starts at the first and walks up.
    /// </summary>
    public IEnumerable<DistancePolygon[]> GetPolygonsOrderedByDistance(double z)
    {
        var startZ = 0;
        var endIndex = Polygons.Length - 1;
        if (z >= Z2)
        {
            // NOTE BoundingBoxCenter handled like a Point
            startZ = Polygons.Length - 1;
        } 
        else if (z >= Z1)
        {
            startZ = Math.Max(0, GetIndex(z));
            endIndex = Math.Max(startZ, Polygons.Length - startZ - 1);
        }

        yield return Polygons[startZ];

        for (var i = 1; i <= endIndex; i++)
        {
            if (startZ - i >= 0)
                yield return Polygons[startZ - i];
            if(startZ + i <  Polygons.Length)
                yield return Polygons[startZ + i];
        }
    }
}

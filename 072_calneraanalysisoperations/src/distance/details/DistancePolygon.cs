/*
 * Describes one slab of a stacked outline: a contour with holes spanning Z1 to Z2. Point tests use
 * the half-open range Z1 ≤ z < Z2 and then the XY projection, which must lie in the contour and in
 * no hole.
 */
using System.Collections.Generic;
using calnera.objectstore.math;


namespace calnera.analysisoperations.distance.details;

class DistancePolygon
{
    public required double Z1 { get; init; }

    public required double Z2 { get; init; }

    public double SizeZ => this.Z2 - this.Z1;

    public required DistanceContour Contour { get; init; }

    public required DistanceContour[] Holes { get; init; }


    public IEnumerable<Point3D> AllPoints()
    {
        foreach (var point in this.Contour.Points)
            yield return point;

        foreach (var hole in this.Holes)
        {
            foreach (var holePoint in hole.Points)
                yield return holePoint;
        }
    }

    /// <summary>
    /// Yields each contour and hole point twice, at Z1 and then at Z2, so n points give 2n: the
    /// slab's lower and upper corners.
    /// </summary>
    public IEnumerable<Point3D> AllLowerAndUpperPoints()
    {
        foreach (var point in this.Contour.Points)
        {
            yield return new Point3D(point.X, point.Y, this.Z1);
            yield return new Point3D(point.X, point.Y, this.Z2);
        }

        foreach (var hole in this.Holes)
        {
            foreach (var holePoint in hole.Points)
            {
                yield return new Point3D(holePoint.X, holePoint.Y, this.Z1);
                yield return new Point3D(holePoint.X, holePoint.Y, this.Z2);
            }
        }

    }

    public bool Contains(Point3D point)
    {
        if (point.Z < this.Z1 || this.Z2 <= point.Z)
            return false;

        return this.ContainsProjection(point);
    }

    /// <summary>
    /// Ignores z entirely; a projection inside any hole counts as outside the polygon.
    /// </summary>
    public bool ContainsProjection(Point3D point)
    {
        if (!this.Contour.ContainsProjection(point))
            return false;

        foreach (var hole in this.Holes)
        {
            if (hole.ContainsProjection(point))
                return false;
        }

        return true;
    }
}

/*
 * Computes a signed minimum surface distance between two distance geometries: negative when one
 * reaches inside the other, zero when their surfaces touch or cross. CalculateDistance dispatches
 * on whether each side is a point, a box only (no polygons) or stacked polygon planes. Each Length
 * overload converts the limit to micrometres and calls a double overload. That overload runs a
 * one-way search, then the reverse search capped by the first result, and merges the two with
 * MinWithSignCheck. Each one-way search samples points of one side and runs the point search for
 * each, capped by the best distance so far; a cancelled token yields positive infinity.
 */
using System;
using System.Linq;
using System.Threading;
using calnera.analysisoperations.coloc;
using calnera.objectstore.math;
using calnera.units;

namespace calnera.analysisoperations.distance.details;

class MinimumHausdorffDistanceCalculator
{
    /// <summary>
    /// Picks the value of smaller magnitude but keeps the sign of distance1: -3 and 2 give -2,
    /// while 1 and -5 give 1.
    /// </summary>
    private static double MinWithSignCheck(double distance1, double distance2)
    {
        distance2 = Math.Abs(distance2);
        if (Math.Abs(distance1) < distance2)
            return distance1;

        return distance1 >= 0 ? distance2 : -distance2;
    }

    /// <summary>
    /// Dividing by 1e-6 reads Value as metres, so 2.5e-6 becomes 2.5. Zero or negative limits
    /// become the smallest positive double, so the maxDistance &lt;= 0 shortcut in the core
    /// searches is not taken.
    /// </summary>
    private static double ToMicroMeters(Length length)
    {
        if (length.Value <= 0)
            return double.Epsilon; // Double.Epsilon must be bigger than 0

        return length.Value / 1e-6;
    }


    public static Length CalculateDistance(DistanceGeometry reference, DistanceGeometry subject,
        Length maximumDistance, bool restrictTo2D,
        CancellationToken token)
    {
        // Two points use the bounding-box point distance. A point on the reference side has its
        // result made non-negative, while a point on the subject side keeps the sign from the
        // point search.
        if (reference.IsPoint && subject.IsPoint)
            return BoundingBoxDistanceCalculator.CalculateDistancePointToPoint(reference, subject);

        if (reference.IsPoint)
            return CalculateDistancePointToGeometry(reference, subject, maximumDistance, restrictTo2D, token).Abs();

        if (subject.IsPoint)
            return CalculateDistancePointToGeometry(subject, reference, maximumDistance, restrictTo2D, token);

        // A side without polygons is treated as its bounds box and sampled at its corners.
        if (reference.Polygons is null || reference.Polygons.Length == 0)
            return CalculateDistanceBoundsToGeometry(reference, subject, maximumDistance, restrictTo2D, token);

        if (subject.Polygons is null || subject.Polygons.Length == 0)
            return CalculateDistanceGeometryToBounds(reference, subject, maximumDistance, restrictTo2D,token);

        return CalculateDistanceGeometryToGeometry(reference, subject, maximumDistance, restrictTo2D,token);
    }

    public static Length CalculateDistancePointToGeometry(DistanceGeometry point, DistanceGeometry geometry,
        Length maximumDistance, bool restrictTo2D, CancellationToken token)
    {
        return Length.Micrometers(
            CalculateDistancePointToGeometry(point, geometry, ToMicroMeters(maximumDistance), restrictTo2D, token));
    }

    /// <summary>
    /// Clamps the limit to at least double.Epsilon and searches from the geometry's point form.
    /// </summary>
    public static double CalculateDistancePointToGeometry(DistanceGeometry point, DistanceGeometry geometry,
        double maximumDistance, bool restrictTo2D, CancellationToken token)
    {
        maximumDistance = Math.Max(double.Epsilon, maximumDistance);

        return CalculateDistancePointToGeometry(point.AsPoint, geometry, maximumDistance, restrictTo2D, token);
    }

    public static Length CalculateDistanceBoundsToGeometry(DistanceGeometry bounds, DistanceGeometry geometry,
        Length maximumDistance, bool restrictTo2D, CancellationToken token)
    {
        return Length.Micrometers(CalculateDistanceBoundsToGeometry(bounds, geometry, ToMicroMeters(maximumDistance),
            restrictTo2D, token));
    }

    public static double CalculateDistanceBoundsToGeometry(DistanceGeometry bounds, DistanceGeometry geometry,
        double maximumDistance, bool restrictTo2D, CancellationToken token)
    {
        maximumDistance = Math.Max(double.Epsilon, maximumDistance);

        // The first pass uses the caller's limit; the second is capped by the first pass's
        // magnitude, so it only has to find something closer. If the first pass finds nothing
        // under the limit, it returns positive infinity and the second pass runs uncapped.
        var boundsDist1 = CalculateDistanceGeometryToBoundsCore(geometry, bounds, maximumDistance, restrictTo2D, token);
        var boundsDist2 = CalculateDistanceBoundsToGeometryCore(bounds, geometry, Math.Abs(boundsDist1), restrictTo2D, token);

        return MinWithSignCheck(boundsDist1, boundsDist2);
    }

    public static Length CalculateDistanceGeometryToBounds(DistanceGeometry geometry, DistanceGeometry bounds,
        Length maximumDistance, bool restrictTo2D, CancellationToken token)
    {
        return Length.Micrometers(
            CalculateDistanceGeometryToBounds(geometry, bounds, ToMicroMeters(maximumDistance), restrictTo2D, token));
    }

    public static double CalculateDistanceGeometryToBounds(DistanceGeometry geometry, DistanceGeometry bounds,
        double maximumDistance, bool restrictTo2D, CancellationToken token)
    {
        maximumDistance = Math.Max(double.Epsilon, maximumDistance);

        var boundsDist1 = CalculateDistanceBoundsToGeometryCore(bounds, geometry, maximumDistance, restrictTo2D, token);
        // Mirror of the bounds-to-geometry case: the bounds corners are searched first, then the
        // geometry's points against the box.
        var boundsDist2 = CalculateDistanceGeometryToBoundsCore(geometry, bounds, Math.Abs(boundsDist1), restrictTo2D,token);

        return MinWithSignCheck(boundsDist1, boundsDist2);
    }

    public static Length CalculateDistanceGeometryToGeometry(DistanceGeometry reference, DistanceGeometry subject,
        Length maximumDistance, bool restrictTo2D,
        CancellationToken token)
    {
        return Length.Micrometers(CalculateDistanceGeometryToGeometry(reference, subject, ToMicroMeters(maximumDistance),
            restrictTo2D, token));
    }

    public static double CalculateDistanceGeometryToGeometry(DistanceGeometry reference, DistanceGeometry subject, double maximumDistance, bool restrictTo2D, CancellationToken token)
    {
        maximumDistance = Math.Max(double.Epsilon, maximumDistance);

        var refToSubDist = CalculateDistanceGeometryToGeometryCore(reference, subject, maximumDistance, restrictTo2D, token);
        // Subject points against the reference run first, then reference points against the
        // subject, capped by that result.
        var subToRefDist = CalculateDistanceGeometryToGeometryCore(subject, reference, Math.Abs(refToSubDist), restrictTo2D,token);

        return MinWithSignCheck(refToSubDist, subToRefDist);
    }

    /// <summary>
    /// Measures every polygon's contour and hole points, at both the polygon's lower and upper z
    /// regardless of restrictTo2D, against the box of bounds. Keeps the signed distance of smallest
    /// magnitude under maxDistance. Returns 0 as soon as a point touches the box or points fall
    /// both inside (negative) and outside, since the surfaces then cross. Returns positive infinity
    /// if no point beats maxDistance.
    /// </summary>
    private static double CalculateDistanceGeometryToBoundsCore(DistanceGeometry geometry, DistanceGeometry bounds,
        double maxDistance, bool restrictTo2D, CancellationToken token)
    {
        if (token.IsCancellationRequested)
            return double.PositiveInfinity;
        if (maxDistance <= 0)
            return 0.0; // can not be closer than bounds

        var foundPointInside = false;
        var foundPointOutside = false;
        var minDistance = maxDistance;
        double dist = double.PositiveInfinity;

        foreach (var polygon in geometry.PolygonsFlattened)
        {
            if (token.IsCancellationRequested)
                return double.PositiveInfinity;

            foreach (var point in polygon.AllLowerAndUpperPoints())
            {
                if (token.IsCancellationRequested)
                    return double.PositiveInfinity;

                var distance = BoundingBoxDistanceCalculator.CalculateDistanceBoundsToPoint(point, bounds, restrictTo2D);

                if (Math.Abs(distance) < minDistance)
                {
                    minDistance = Math.Abs(distance);
                    dist = distance;
                }


                if (minDistance <= 0)
                    return 0;

                if (distance < 0)
                    foundPointInside = true;
                else
                    foundPointOutside = true;

                if (foundPointInside && foundPointOutside)
                    return 0;
            }
        }


        return dist;
    }

    /// <summary>
    /// Samples the four corners of the bounds rectangle once per unit z step from Z1 to Z2
    /// inclusive; Z1 2 and Z2 4 give 3 steps and 12 queries. Each corner is measured against
    /// geometry, capped by the best distance so far. The inside/outside and zero rules match the
    /// geometry-to-bounds pass.
    /// </summary>
    private static double CalculateDistanceBoundsToGeometryCore(DistanceGeometry bounds, DistanceGeometry geometry,
        double maxDistance, bool restrictTo2D, CancellationToken token)
    {
        if (token.IsCancellationRequested)
            return double.PositiveInfinity;
        if (maxDistance <= 0)
            return 0.0; // can not be closer than bounds

        var foundPointInside = false;
        var foundPointOutside = false;
        var minDistance = maxDistance;
        double dist = double.PositiveInfinity;

        // The mid z is kept in 2D, where point.Z is never overwritten, so every z step repeats the
        // same four corners.
        var bz = (bounds.Z1 + bounds.Z2) / 2.0;
        var points = new[]
        {
            new Point3D(bounds.X1, bounds.Y1, bz),
            new Point3D(bounds.X1, bounds.Y2, bz),
            new Point3D(bounds.X2, bounds.Y2, bz),
            new Point3D(bounds.X2, bounds.Y1, bz)
        };

        for (var z = bounds.Z1; z <= bounds.Z2; z++)
        {
            if (token.IsCancellationRequested)
                return double.PositiveInfinity;

            for (var i = 0; i < points.Length; i++)

            {
                if (token.IsCancellationRequested)
                    return double.PositiveInfinity;

                var point = points[i];
                if (!restrictTo2D)
                    point.Z = z;

                var distance = CalculateDistancePointToGeometry(point, geometry, minDistance, restrictTo2D, token);

                if (Math.Abs(distance) < minDistance)
                {
                    minDistance = Math.Abs(distance);
                    dist = distance;
                }


                if (minDistance <= 0)
                    return 0;

                if (distance < 0)
                    foundPointInside = true;
                else
                    foundPointOutside = true;

                if (foundPointInside && foundPointOutside)
                    return 0;
            }
        }

        return dist;
    }

    /// <summary>
    /// Samples the subject's polygon points: only contour and hole points in 2D, or copies at each
    /// polygon's lower and upper z in 3D. Each is measured against reference. The cap shrinks with
    /// every closer hit, so later point searches can stop sooner.
    /// </summary>
    static double CalculateDistanceGeometryToGeometryCore(DistanceGeometry reference, DistanceGeometry subject,
        double maxDistance, bool restrictTo2D,
        CancellationToken token)
    {
        if (token.IsCancellationRequested)
            return double.PositiveInfinity;
        if (maxDistance <= 0)
            return 0.0; // can not be closer than bounds

        var foundPointInside = false;
        var foundPointOutside = false;
        var minDistance = maxDistance;
        double dist = double.PositiveInfinity;

        foreach (var polygon in subject.PolygonsFlattened)
        {
            if (token.IsCancellationRequested)
                return double.PositiveInfinity;

            foreach (var point in restrictTo2D ? polygon.AllPoints() : polygon.AllLowerAndUpperPoints())
            {
                if (token.IsCancellationRequested)
                    return double.PositiveInfinity;
                
                var distance = CalculateDistancePointToGeometry(point, reference, minDistance, restrictTo2D, token);

                if (Math.Abs(distance) < minDistance)
                {
                    minDistance = Math.Abs(distance);
                    dist = distance;
                }

                if (minDistance <= 0)
                    return 0;

                if (distance < 0)
                    foundPointInside = true;
                else
                    foundPointOutside = true;

                if (foundPointInside && foundPointOutside)
                    return 0;
            }
        }

        return dist;
    }

    /// <summary>
    /// Returns a negative distance when point lies within geometry, a positive one outside, and
    /// ±infinity when nothing is nearer than maxDistance. Inside is decided only on the plane
    /// GetIndex gives for point.Z (-1 for none), by testing the point's XY projection against that
    /// plane's polygons.
    /// </summary>
    private static double CalculateDistancePointToGeometry(Point3D point, DistanceGeometry geometry, double maxDistance, bool restrictTo2D, CancellationToken token)
    {
        var pointInsideGeometry = false;
        var startingPlane = geometry.GetIndex(point.Z);

        if (startingPlane != -1)
        {
            foreach (var polygon in geometry.Polygons[startingPlane])
            {
                if (polygon.ContainsProjection(point))
                {
                    pointInsideGeometry = true;
                    break;
                }
            }
        }

        if (token.IsCancellationRequested)
            return double.PositiveInfinity;

        
        var minDistance = maxDistance;
        var distance = pointInsideGeometry ? double.NegativeInfinity : double.PositiveInfinity;

        // For an inside point, finds the run of consecutive planes around the starting plane whose
        // polygons also contain the projection, recording the lowest Z1 and the highest Z2
        // reached.
        if (pointInsideGeometry)
        {
            // Caps the downward walk: with 10 planes and start 6 this is 5, so planes 5 down to 1
            // may be tested.
            var maxPlaneCount = geometry.Polygons.Length - startingPlane + 1;

            var zMinIndex = Math.Max(0, startingPlane - maxPlaneCount);

            var containedPlaneMinZ = geometry.Polygons[startingPlane][0].Z1;
            var containedPlaneMinIndex = startingPlane;

            for (var z = startingPlane - 1; z >= zMinIndex; z--)
            {
                var contained = false;

                foreach (var polygon in geometry.Polygons[z])
                {
                    if (polygon.ContainsProjection(point))
                    {
                        contained = true;
                        containedPlaneMinZ = polygon.Z1;
                        containedPlaneMinIndex = z;
                        break;
                    }
                }

                if (token.IsCancellationRequested)
                    return double.PositiveInfinity;

                if (contained == false)
                    break;
            }


            // Upward cap: if the downward run reached index 4 from start 6, this is min(5, 2) + 1
            // = 3, so planes up to 9 (clamped to the last index) may be tested.
            maxPlaneCount = Math.Min(maxPlaneCount, startingPlane - containedPlaneMinIndex) + 1;

            var zMaxIndex = Math.Min(geometry.Polygons.Length - 1, startingPlane + maxPlaneCount);

            var containedPlaneMaxZ = geometry.Polygons[startingPlane][0].Z2;
            var containedPlaneMaxIndex = startingPlane;

            for (var z = startingPlane + 1; z <= zMaxIndex; z++)
            {
                var contained = false;
                foreach (var polygon in geometry.Polygons[z])
                {
                    if (polygon.ContainsProjection(point))
                    {
                        contained = true;
                        containedPlaneMaxZ = polygon.Z2;
                        containedPlaneMaxIndex = z;
                        break;
                    }
                }
                
                if (token.IsCancellationRequested)
                    return double.PositiveInfinity;

                if (contained == false)
                    break;
            }

            maxPlaneCount = Math.Max(startingPlane - containedPlaneMinIndex, containedPlaneMaxIndex - startingPlane) + 1;

            containedPlaneMinIndex = Math.Max(containedPlaneMinIndex, startingPlane - maxPlaneCount);
            containedPlaneMaxIndex = Math.Min(containedPlaneMaxIndex, startingPlane + maxPlaneCount);

            if (!restrictTo2D)
            {
                var distance1 = containedPlaneMinZ - point.Z; // negativ: point between plane and containedPlaneMinZ
                var distance2 = point.Z - containedPlaneMaxZ; // negativ: point between plane and containedPlaneMaxZ

                // The larger value is minus the gap to the nearer end of the contained column: for
                // a column spanning z 2 to 7 and a point at z 3, the values are -1 and -4, so -1.
                var dist = Math.Max(distance1, distance2);
                if (Math.Abs(dist) < minDistance)
                {
                    minDistance = Math.Abs(dist);
                    distance = dist;
                }

                // point is between 2 planes and is inside a polygon
                if (minDistance <= 0)
                    return 0;
            }

            // In each contained plane, the first polygon holding the projection gives the in-plane
            // distance to its contour or holes, as a negative value.
            for (var z = containedPlaneMinIndex; z <= containedPlaneMaxIndex; z++)
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var polygon in geometry.Polygons[z])
                {
                    if (token.IsCancellationRequested)
                        return double.PositiveInfinity;

                    if (polygon.ContainsProjection(point))
                    {
                        var d = CalculateDistancePointToPolygon(point, polygon, true, minDistance);

                        if (Math.Abs(d) < minDistance)
                        {
                            minDistance = Math.Abs(d);
                            distance = d;
                        }

                        if (minDistance <= 0)
                            return 0;

                        break;
                    }
                }
            }
        }
        else
        {
            // The first polygon's thickness serves as the slab size for every plane, so
            // Polygons[0] must be non-empty.
            var sizeZPolys = geometry.Polygons[0][0].SizeZ;
            foreach (var polygon in geometry.GetPolygonsOrderedByDistance(point.Z).SelectMany(polys => polys))
            {
                if (token.IsCancellationRequested)
                    return double.PositiveInfinity;

                // In 3D the loop stops once a polygon's z gap exceeds the best distance plus one
                // slab, e.g. best 2, slab 1, gap 3.5. The stop holds only if
                // GetPolygonsOrderedByDistance yields planes by increasing z distance from
                // point.Z.
                if (!restrictTo2D)
                {
                    if (polygon.Z2 < point.Z)
                    {
                        if (point.Z - polygon.Z2 > minDistance + sizeZPolys)
                            break;
                    }
                    else if (polygon.Z1 > point.Z)
                    {
                        if (polygon.Z1 - point.Z > minDistance + sizeZPolys)
                            break;
                    }
                }


                var d = CalculateDistancePointToPolygon(point, polygon, false, minDistance);

                if (Math.Abs(d) < minDistance)
                {
                    minDistance = Math.Abs(d);
                    distance = d;
                }

                if (minDistance <= 0)
                    return 0;
            }
        }


        return distance;
    }


    /// <summary>
    /// dz is the vertical gap from point to the polygon's slab, or zero inside it; a gap above
    /// maxDistance returns ±infinity according to pointIsInside. For an inside point the result is
    /// negative: -dz when the projection misses the contour or falls in a hole (negative infinity
    /// if the point lies within the slab), otherwise minus the nearer of the contour and hole
    /// distances. For an outside point it is the contour or hole distance when the projection
    /// misses the filled area, otherwise dz; a point 2 above the filled area gives 2.
    /// </summary>
    private static double CalculateDistancePointToPolygon(Point3D point, DistancePolygon polygon, bool pointIsInside,
        double maxDistance)
    {
        double dz = 0;
        var pointInPlane = false;
        if (point.Z < polygon.Z1)
        {
            dz = polygon.Z1 - point.Z;
            // move z coords - otherwise DistanceToContourZ calculation can be wrong
            point = new Point3D(point.X, point.Y, point.Z + (polygon.Z2 - polygon.Z1) / 2);
        }
        else if (point.Z > polygon.Z2)
        {
            dz = point.Z - polygon.Z2;
            // move z coords - otherwise DistanceToContourZ calculation can be wrong
            point = new Point3D(point.X, point.Y, point.Z - (polygon.Z2 - polygon.Z1) / 2);
        }
        else
        {
            // In-slab points take the contour's z, so the contour distance is measured within its
            // plane.
            point = new Point3D(point.X, point.Y, polygon.Contour[0].Z);
            pointInPlane = true;
        }

        if (dz > maxDistance)
        {
            return pointIsInside ? double.NegativeInfinity : double.PositiveInfinity;
        }

        if (pointIsInside)
        {
            if (!polygon.Contour.ContainsProjection(point))
            {
                return pointInPlane ? double.NegativeInfinity : -dz;
            }

            foreach (var hole in polygon.Holes)
            {
                if (hole.ContainsProjection(point))
                {
                    return -dz;
                }
            }

            double min;

            min = polygon.Contour.Distance(point);

            if (min <= 0)
                return 0;

            foreach (var hole in polygon.Holes)
            {
                var d = hole.Distance(point);
                if (Math.Abs(d) < min)
                    min = d;
                if (min <= 0)
                    return 0;
            }

            return -min;

        }
        else
        {
            if (!polygon.Contour.ContainsProjection(point))
            {
                return polygon.Contour.Distance(point);
            }

            foreach (var hole in polygon.Holes)
            {
                if (hole.ContainsProjection(point))
                {
                    return hole.Distance(point);
                }
            }

            return dz;
        }
    }
}

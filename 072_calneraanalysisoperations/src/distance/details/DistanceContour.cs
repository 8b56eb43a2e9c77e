/*
 * Holds a closed polygon of 3D points and answers whether a point's XY projection lies inside it
 * and how far a point is from its nearest edge. The constructor records the XY bounding rectangle
 * and, when the point count exceeds the given threshold, builds an octree of edges so both queries
 * visit only nodes near the query; smaller polygons scan every edge. Both paths treat the last
 * point as joined back to the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore.math;

namespace calnera.analysisoperations.distance.details;

internal class DistanceContour
{
    public Point3D[] Points { get; private init; }
    public double X1 { get; private init; }
    public double X2 { get; private init; }
    public double Y1 { get; private init; }
    public double Y2 { get; private init; }

    private OctreeNode<DistanceEdge>? edgesOctree = null;

    /// <summary>
    /// With no points the bounds keep their infinite starting values, so the quick rectangle test
    /// rejects every point.
    /// </summary>
    public DistanceContour(Point3D[] points, int octreeThreshold)
    {
        Points = points;

        X1 = double.PositiveInfinity;
        X2 = double.NegativeInfinity;
        Y1 = double.PositiveInfinity;
        Y2 = double.NegativeInfinity;
        foreach (var point in points)
        {
            X1 = Math.Min(X1, point.X);
            X2 = Math.Max(X2, point.X);
            Y1 = Math.Min(Y1, point.Y);
            Y2 = Math.Max(Y2, point.Y);
        }

        if (points.Length > octreeThreshold)
        {
            // Edges From Points
            var edges = points.Zip(points.Skip(1).Append(points[0]), (p1, p2) => new DistanceEdge(p1, p2));

            // Octree
            edgesOctree = DistancEdgeOctreeCreator.CreateOctree(edges);
        }
    }

    public Point3D this[int index] => Points[index];

    /// <summary>
    /// Uses the even-odd rule: each edge crossed by a horizontal ray running from the point toward
    /// smaller X flips the result, so an odd count means inside.
    /// </summary>
    public bool ContainsProjection(Point3D point)
    {
        if (point.X < X1 || X2 < point.X)
            return false;
        if (point.Y < Y1 || Y2 < point.Y)
            return false;

        var contains = false;

        if (edgesOctree != null)
        {
            // Calculate
            // PERFORMANCE: Use an octree including edge bounds
            var query = new OctreeNodeBounds()
            {
                X1 = double.NegativeInfinity,
                X2 = +double.PositiveInfinity,
                Y1 = point.Y,
                Y2 = point.Y,
            };
            // The query is a full-width band at the point's Y, so every node holding an edge that
            // could cross the ray is visited.
            var nodes = edgesOctree.GetNodesInRange(query, double.PositiveInfinity, true);
            foreach (var node in nodes)
            {
                foreach (var edge in node.Objects)
                {
                    if (IntersectsLine(point, edge.Point1, edge.Point2))
                    {
                        contains = !contains;
                    }
                }
            }
        }
        else
        {
            // Calculate
            var length = Points.Length;
            // Starting with the last point makes the first pair the closing edge.
            var pi = Points[length - 1];
            for (var n = 0; n < length; n++)
            {
                var pj = Points[n];
                if (IntersectsLine(point, pi, pj))
                {
                    contains = !contains;
                }
                pi = pj;
            }
        }

        return contains;
    }
    /// <summary>
    /// An edge counts only if one end lies strictly below point.Y and the other at or above it, so
    /// a vertex on the ray is counted once and the division never sees equal Y values; edge
    /// (0,0)-(0,10) against point (5,5) crosses at x 0, left of 5, so it counts.
    /// </summary>
    private bool IntersectsLine(Point3D point, Point3D pLast, Point3D pNext)
    {
        if ((pLast.Y < point.Y && pNext.Y >= point.Y) || (pNext.Y < point.Y && pLast.Y >= point.Y))
        {
            if ((pLast.X + ((point.Y - pLast.Y) / (pNext.Y - pLast.Y)) * (pNext.X - pLast.X)) < point.X)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the Euclidean distance from the point to the nearest edge using all three
    /// coordinates, with no sign for inside; it works in squared distances, takes the root once at
    /// the end, and yields infinity when no edge is checked.
    /// </summary>
    public double Distance(Point3D point)
    {
        var distance = double.PositiveInfinity;

        if (edgesOctree != null)
        {
            // Calculate
            // PERFORMANCE: Use an octree including edge bounds
            var query = new OctreeNodeBounds()
            {
                X1 = point.X,
                X2 = point.X,
                Y1 = point.Y,
                Y2 = point.Y,
            };
            var nodes = edgesOctree.GetNodesInRange(query, double.PositiveInfinity, true);
            foreach (var node in nodes)
            {
                // Squared node distances are compared against the squared best, which assumes the
                // nodes come nearest first, so the loop can stop early.
                if (node.Distance * node.Distance > distance)
                {
                    break;
                }

                foreach (var edge in node.Objects)
                {
                    var currentDistance = DistanceSquared(point, edge.Point1, edge.Point2);
                    // Zero means the point lies on an edge and nothing can be closer, so the
                    // method returns at once.
                    if (currentDistance <= 0.0)
                        return 0.0;
                    if (currentDistance < distance)
                        distance = currentDistance;
                }
            }
        }
        else
        {
            // Calculate
            var length = Points.Length;
            for (var i = 0; i < length; i++)
            {
                var pi = Points[i];
                var pj = Points[(i + 1) % length]; // IMPORTANT: Poylgon and not polyline!!
                var currentDistance = DistanceSquared(point, pi, pj);
                if (currentDistance <= 0.0)
                    return 0.0;
                if (currentDistance < distance)
                    distance = currentDistance;
            }
        }

        return Math.Sqrt(distance);
    }
    /// <summary>
    /// Projects the point onto the segment, with f the fraction along pi to pj: pi (0,0,0), pj
    /// (10,0,0) and point (4,3,0) give f 0.4 and 9, while point (-3,4,0) gives f -0.3 and falls
    /// back to the nearer endpoint, 25. A zero-length edge uses the distance to pi.
    /// </summary>
    private static double DistanceSquared(Point3D point, Point3D pi, Point3D pj)
    {
        var dx = pj - pi;
        var dxs = dx.SquaredLength;
        if (dxs > 0.0)
        {
            var dp = point - pi;
            var dq = point - pj;
            var f = Vector3D.ScalarProduct(dp, dx) / dxs;
            if (0.0 < f && f < 1.0)
            {
                return (dp - dx * f).SquaredLength;
            }
            return Math.Min(dp.SquaredLength, dq.SquaredLength);
        }
        else
        {
            return (pi - point).SquaredLength;
        }
    }
    private struct DistanceEdge
    {
        public Point3D Point1 { get; }
        public Point3D Point2 { get; }

        public DistanceEdge(Point3D Point1, Point3D Point2)
        {
            this.Point1 = Point1;
            this.Point2 = Point2;
        }
    }

    /// <summary>
    /// Builds the edge octree from XY bounds only; an edge belongs to a node only when both its
    /// endpoints fall inside that node's rectangle, ends included.
    /// </summary>
    private class DistancEdgeOctreeCreator : OctreeCreator<DistanceEdge>
    {
        public static OctreeNode<DistanceEdge> CreateOctree(IEnumerable<DistanceEdge> objects)
        {
            var creator = new DistancEdgeOctreeCreator();
            var result = creator.CreateTree(objects, [1, 1, 1]);
            return result;
        }

        protected override OctreeNodeBounds CalculateBounds(IEnumerable<DistanceEdge> objects)
        {
            var xMin = double.PositiveInfinity;
            var xMax = double.NegativeInfinity;
            var yMin = double.PositiveInfinity;
            var yMax = double.NegativeInfinity;

            foreach (var obj in objects)
            {
                xMin = Math.Min(xMin, Math.Min(obj.Point1.X, obj.Point2.X));
                xMax = Math.Max(xMax, Math.Max(obj.Point1.X, obj.Point2.X));
                yMin = Math.Min(yMin, Math.Min(obj.Point1.Y, obj.Point2.Y));
                yMax = Math.Max(yMax, Math.Max(obj.Point1.Y, obj.Point2.Y));
            }

            return new OctreeNodeBounds() { X1 = xMin, X2 = xMax, Y1 = yMin, Y2 = yMax };
        }

        protected override bool Contains(OctreeNodeBounds bounds, DistanceEdge obj)
        {
            return Contains(bounds, obj.Point1) && Contains(bounds, obj.Point2);
        }

        private bool Contains(OctreeNodeBounds bounds, Point3D point)
        {
            var result =
                point.X >= bounds.X1 && point.X <= bounds.X2 &&
                point.Y >= bounds.Y1 && point.Y <= bounds.Y2;
            return result;
        }
    }
}

/*
 * Finds where line segments, polylines and polygons cross, and splits segments at those crossings.
 * Every crossing test ends in one of the two IntersectLine overloads, which solve the two segment
 * parameters in closed form. The shape and polygon methods walk consecutive point pairs as
 * segments and pass each one to IntersectLine, either stopping at the first hit or appending every
 * hit to a list the caller owns. CreateIntersectionLines chains the rest: it checks that the
 * polygon and the reference shape overlap, gathers all their segments, and splits them at mutual
 * crossings with IntersectLines. It then keeps only pieces inside the polygon and lets
 * CalculateIntersections link the surviving pieces to each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// Declares only static methods and constants, so nothing is kept between calls.
/// </summary>
public class GeometryIntersectionHelper
{
    /// <summary>
    /// Pieces and end-point gaps of 0.1 or less count as zero length: IntersectLines drops such
    /// pieces, and CalculateIntersections links lines whose end points come closer than this.
    /// </summary>
    private const double MinDistance = 0.1;
    /// <summary>
    /// Scaled by the shorter segment's length to give the absolute tolerance for the parallel and
    /// collinear tests in IntersectLine.
    /// </summary>
    private const double RelativeTolerance = 1E-06;

    /// <summary>
    /// Walks the reference shape as an open polyline, with no segment from the last point back to
    /// the first, and stops at the first segment that crosses line. Because line is passed as the
    /// first segment, the point is computed along it. On false the ref value is left as passed in,
    /// and a single-point shape gives no segments and returns false.
    /// </summary>
    public static bool IntersectShapeWithLine(IList<Point> referenceShapePoints, LineGeometry line, ref Point intersectionPoint)
    {
        LineGeometry referenceShapeLine = new LineGeometry();
        referenceShapeLine.StartPoint = referenceShapePoints[0];
        for (var pointId = 1; pointId < referenceShapePoints.Count; pointId++)
        {
            referenceShapeLine.EndPoint = referenceShapePoints[pointId];
            if (IntersectLine(line, referenceShapeLine, ref intersectionPoint))
            {
                return true;
            }
            // The end point becomes the next start, so one LineGeometry object is reused for every
            // segment.
            referenceShapeLine.StartPoint = referenceShapeLine.EndPoint;
        }
        return false;
    }

    /// <summary>
    /// Appends each crossing between a polygon edge and the reference shape to intersectionPoints,
    /// and the index of the edge's first point to intersectionSegmentStartPointIds, so the two
    /// lists stay aligned entry by entry. Existing entries are kept. Example: two hits on the edge
    /// from point 2 to point 3 add the index 2 twice. For a closed polygon, the edge from the last
    /// point back to point 0 gets index Count - 1.
    /// </summary>
    public static void IntersectPolygonWithReferenceShape(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, 
        Collection<int> intersectionSegmentStartPointIds, IList<Point> intersectionPoints)
    {
        // Any null argument makes the call a silent no-op.
        if (referenceShapePoints == null || polygonGraphics == null || intersectionSegmentStartPointIds == null || intersectionPoints == null)
        {
            return;
        }
        IList<Point> polygonPoints = polygonGraphics.GetPoints();
        // Fewer than two points give no edge, so nothing is added.
        if (polygonPoints == null || polygonPoints.Count < 2)
        {
            return;
        }

        LinePoints polygonLine = new();
        polygonLine.Point1 = polygonPoints[0];
        for (var pointId = 1; pointId < polygonPoints.Count; pointId++)
        {
            polygonLine.Point2 = polygonPoints[pointId];
            IList<Point> intersectionPts = new List<Point>();
            // A fresh list per edge lets each of its hits be tagged with this edge's start index.
            if (IntersectShapeWithLine(referenceShapePoints, ref polygonLine, intersectionPts))
            {
                foreach (Point pt in intersectionPts)
                {
                    getIntersectionPoints(pointId - 1, pt);
                }
            }
            polygonLine.Point1 = polygonLine.Point2;
        }
        if (polygonGraphics.Closed)
        {
            polygonLine.Point1 = polygonPoints[polygonPoints.Count - 1];
            polygonLine.Point2 = polygonPoints[0];
            IList<Point> intersectionPts = new List<Point>();
            if (IntersectShapeWithLine(referenceShapePoints, ref polygonLine, intersectionPts))
            {
                foreach (Point pt in intersectionPts)
                {
                    getIntersectionPoints(polygonPoints.Count - 1, pt);
                }
            }
        }

        // All additions go through here, so the two output lists always grow together.
        void getIntersectionPoints(int startPointId, Point intersectionPoint)
        {
            intersectionSegmentStartPointIds.Add(startPointId);
            intersectionPoints.Add(intersectionPoint);
        }
    }

    /// <summary>
    /// Span-based variant for render points. It appends crossing points straight into
    /// intersectionPoints without edge indexes, and takes the closed flag as a parameter.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void IntersectPolygonWithReferenceShape(
                        ReadOnlySpan<Point> referenceShapePoints,
                        ReadOnlySpan<Point> polygonRenderPoints,
                        bool isPolygonClosed,
                        List<Point> intersectionPoints)
    {
        if (referenceShapePoints == null || polygonRenderPoints == null)
            return;

        int polygonPointsLength = polygonRenderPoints.Length;
        // Fewer than two render points give no edge, so nothing is added.
        if (polygonPointsLength < 2)
              return;

        LinePoints polygonLine = new() { Point1 = polygonRenderPoints[0] };
        for (int pointId = 1; pointId < polygonPointsLength; pointId++)
        {
            polygonLine.Point2 = polygonRenderPoints[pointId];
            IntersectShapeWithLine(referenceShapePoints, ref polygonLine, intersectionPoints);
            polygonLine.Point1 = polygonLine.Point2;
        }
        if (isPolygonClosed)
        {
            polygonLine.Point1 = polygonRenderPoints[polygonPointsLength - 1];
            polygonLine.Point2 = polygonRenderPoints[0];
            IntersectShapeWithLine(referenceShapePoints, ref polygonLine, intersectionPoints);
        }
    }

    /// <summary>
    /// Collects every crossing of line with consecutive polygon edges into intersectionPoints and
    /// returns whether at least one was found. The edge from the last point back to the first is
    /// not tested, so only a list that repeats its first point at the end is handled as closed.
    /// </summary>
    public static bool IntersectPolygonWithLine(IList<Point> polygonPoints, LineGeometry line, IList<Point> intersectionPoints)
    {
        LineGeometry polygonLine = new LineGeometry();
        polygonLine.StartPoint = polygonPoints[0];
        var tmpIntersection = false;
        for (var pointId = 1; pointId < polygonPoints.Count; pointId++)
        {
            polygonLine.EndPoint = polygonPoints[pointId];
            // Cheap rejection. An edge whose two end points are both strictly below, or both
            // strictly above, both ends of line cannot reach line's Y range, so IntersectLine is
            // skipped. Example: for a line from y=0 to y=5, an edge from y=6 to y=9 is skipped,
            // while an edge touching y=5 is still tested.
            if ((polygonLine.StartPoint.Y < line.StartPoint.Y && polygonLine.StartPoint.Y < line.EndPoint.Y && 
                 polygonLine.EndPoint.Y < line.StartPoint.Y && polygonLine.EndPoint.Y < line.EndPoint.Y) ||
                (polygonLine.StartPoint.Y > line.StartPoint.Y && polygonLine.StartPoint.Y > line.EndPoint.Y &&
                 polygonLine.EndPoint.Y > line.StartPoint.Y && polygonLine.EndPoint.Y > line.EndPoint.Y))
            {
                polygonLine.StartPoint = polygonLine.EndPoint;
                continue;
            }
            Point intersectionPoint = new Point();
            // The edge is line1 here, so the crossing point is interpolated along the edge.
            if (IntersectLine(polygonLine, line, ref intersectionPoint))
            {
                intersectionPoints.Add(intersectionPoint);
                tmpIntersection = true;
            }
            polygonLine.StartPoint = polygonLine.EndPoint;
        }
        return tmpIntersection;
    }

    /// <summary>
    /// Like the LineGeometry overload, but it keeps going after a hit and appends every crossing
    /// with the open-polyline reference shape. It returns true if any point was added; linePoints
    /// is line1, so each point lies on it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IntersectShapeWithLine(IList<Point> referenceShapePoints, ref LinePoints linePoints, IList<Point> intersectionPoints)
    {
        LinePoints referenceShapeLinePoints = new();
        // Point is a value type, so Add stores a copy and this one variable can be reused for
        // every segment.
        Point intersectionPoint = new();
        referenceShapeLinePoints.Point1 = referenceShapePoints[0];
        var ret = false;
        for (var pointId = 1; pointId < referenceShapePoints.Count; pointId++)
        {
            referenceShapeLinePoints.Point2 = referenceShapePoints[pointId];
            if (IntersectLine(ref linePoints, ref referenceShapeLinePoints, ref intersectionPoint))
            {
                intersectionPoints.Add(intersectionPoint);
                ret = true;
            }
            referenceShapeLinePoints.Point1 = referenceShapeLinePoints.Point2;
        }
        return ret;
    }

    /// <summary>
    /// Same walk as the IList overload, reading the reference shape from a span.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IntersectShapeWithLine(ReadOnlySpan<Point> referenceShapePoints, ref LinePoints linePoints, List<Point> intersectionPoints)
    {
        LinePoints referenceShapeLinePoints = new();
        Point intersectionPoint = new();
        referenceShapeLinePoints.Point1 = referenceShapePoints[0];
        var ret = false;
        for (var pointId = 1; pointId < referenceShapePoints.Length; pointId++)
        {
            referenceShapeLinePoints.Point2 = referenceShapePoints[pointId];
            if (IntersectLine(ref linePoints, ref referenceShapeLinePoints, ref intersectionPoint))
            {
                intersectionPoints.Add(intersectionPoint);
                ret = true;
            }
            referenceShapeLinePoints.Point1 = referenceShapeLinePoints.Point2;
        }
        return ret;
    }

    /// <summary>
    /// Segment test where line1 runs from A to B and line2 from C to D. dNormA is the cross product
    /// of their directions; p1 and p2 give the crossing's position along line1 and line2, with 0 at
    /// the start and 1 at the end. Example: A (0,0), B (2,0), C (1,-1), D (1,1) give dNormA 4,
    /// dNormB 2 and dDenom 2, so p1 = p2 = 0.5 and the point is (1,0). intersectionPoint is written
    /// only when true is returned.
    /// </summary>
    public static bool IntersectLine(LineGeometry line1, LineGeometry line2, ref Point intersectionPoint)
    {
        double dNormA = (line2.EndPoint.Y - line2.StartPoint.Y) * (line1.EndPoint.X - line1.StartPoint.X) -
                      (line2.EndPoint.X - line2.StartPoint.X) * (line1.EndPoint.Y - line1.StartPoint.Y);
        double dNormB = (line2.EndPoint.X - line2.StartPoint.X) * (line1.StartPoint.Y - line2.StartPoint.Y) -
                      (line2.EndPoint.Y - line2.StartPoint.Y) * (line1.StartPoint.X - line2.StartPoint.X);
        double dDenom = (line1.EndPoint.X - line1.StartPoint.X) * (line1.StartPoint.Y - line2.StartPoint.Y) -
                      (line1.EndPoint.Y - line1.StartPoint.Y) * (line1.StartPoint.X - line2.StartPoint.X);
        double dRelLength1 = (line1.StartPoint - line1.EndPoint).Length;
        double dRelLength2 = (line2.StartPoint - line2.EndPoint).Length;
        // The tolerance grows with the shorter segment. A zero-length segment makes it 0, so the
        // parallel branch is skipped, the divisions below give NaN or infinity, and the range test
        // returns false.
        double dRel = Math.Min(dRelLength1, dRelLength2) * RelativeTolerance;
        if (Math.Abs(dNormA) < dRel)
        {
            // Both lines are parallel. Are we on the same line?
            if (Math.Abs(dNormB) < dRel && Math.Abs(dDenom) < dRel)
            {
                // Yes. Is there an overlap?
                if (Math.Abs(dRelLength2 - ((line2.StartPoint - line1.StartPoint).Length + (line1.StartPoint - line2.EndPoint).Length)) < dRel)
                {
                    // Collinear case: line1's start lies on line2 when its distances to both ends
                    // of line2 add up to line2's length, and that start is reported as the
                    // crossing.
                    intersectionPoint = line1.StartPoint;
                    return true;
                }
                // Otherwise line1's end is tested the same way. Only line1's end points are tried,
                // so a collinear line2 lying strictly inside line1 returns false.
                if (Math.Abs(dRelLength2 - ((line2.StartPoint - line1.EndPoint).Length + (line1.EndPoint - line2.EndPoint).Length)) < dRel)
                {
                    intersectionPoint = line1.EndPoint;
                    return true;
                }
            }
            return false;
        }
        // p1 = dNormB / dNormA is the parameter on line1, and p2 = dDenom / dNormA the parameter
        // on line2.
        double p1 = dNormB / dNormA;
        double p2 = dDenom / dNormA;
        // Both values must lie in [0, 1.000001]. The small overshoot lets a crossing at an end
        // point survive rounding, while any negative value is rejected.
        if ((p1 >= 0.0) && (p1 <= 1.000001) && (p2 >= 0.0) && (p2 <= 1.000001))
        {
            // Wir haben einen Schnittpunkt
            intersectionPoint.X = line1.StartPoint.X + p1 * (line1.EndPoint.X - line1.StartPoint.X);
            intersectionPoint.Y = line1.StartPoint.Y + p1 * (line1.EndPoint.Y - line1.StartPoint.Y);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same arithmetic as the LineGeometry overload, applied to LinePoints passed by ref, with
    /// Point1 as the start and Point2 as the end.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IntersectLine(ref LinePoints line1, ref LinePoints line2, ref Point intersectionPoint)
    {
        double dNormA = (line2.Point2.Y - line2.Point1.Y) * (line1.Point2.X - line1.Point1.X) -
                      (line2.Point2.X - line2.Point1.X) * (line1.Point2.Y - line1.Point1.Y);
        double dNormB = (line2.Point2.X - line2.Point1.X) * (line1.Point1.Y - line2.Point1.Y) -
                      (line2.Point2.Y - line2.Point1.Y) * (line1.Point1.X - line2.Point1.X);
        double dDenom = (line1.Point2.X - line1.Point1.X) * (line1.Point1.Y - line2.Point1.Y) -
                      (line1.Point2.Y - line1.Point1.Y) * (line1.Point1.X - line2.Point1.X);
        double dRelLength1 = (line1.Point1 - line1.Point2).Length;
        double dRelLength2 = (line2.Point1 - line2.Point2).Length;
        double dRel = Math.Min(dRelLength1, dRelLength2) * RelativeTolerance;
        if (Math.Abs(dNormA) < dRel)
        {
            // Both lines are parallel. Are we on the same line?
            if (Math.Abs(dNormB) < dRel && Math.Abs(dDenom) < dRel)
            {
                // Yes. Is there an overlap?
                if (Math.Abs(dRelLength2 - ((line2.Point1 - line1.Point1).Length + (line1.Point1 - line2.Point2).Length)) < dRel)
                {
                    intersectionPoint = line1.Point1;
                    return true;
                }
                if (Math.Abs(dRelLength2 - ((line2.Point1 - line1.Point2).Length + (line1.Point2 - line2.Point2).Length)) < dRel)
                {
                    intersectionPoint = line1.Point2;
                    return true;
                }
            }
            return false;
        }
        double p1 = dNormB / dNormA;
        double p2 = dDenom / dNormA;
        if ((p1 >= 0.0) && (p1 <= 1.000001) && (p2 >= 0.0) && (p2 <= 1.000001))
        {
            // Wir haben einen Schnittpunkt
            intersectionPoint.X = line1.Point1.X + p1 * (line1.Point2.X - line1.Point1.X);
            intersectionPoint.Y = line1.Point1.Y + p1 * (line1.Point2.Y - line1.Point1.Y);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Splits each line at its crossings with every other line. Crossings are first recorded on
    /// both lines' Intersections lists, which changes the input. Each line's list is then sorted by
    /// distance from its start and the line is cut into new InterLine pieces; a line without
    /// crossings passes through as the same object.
    /// </summary>
    internal static IList<InterLine> IntersectLines(IList<InterLine> oldLines)
    {
        TimingSection section = new TimingSection(typeof(GeometryHelper), 17, "IntersectLines", "IntersectLines");

        IList<InterLine> newLines = new List<InterLine>();

        for (int line_1 = 0; line_1 < oldLines.Count; ++line_1)
        {
            for (int line_2 = line_1 + 1; line_2 < oldLines.Count; ++line_2)
            {
                Point intersectionPoint = new Point();
                // A pair is skipped when IsIntersectionLineContained on the first line reports the
                // second.
                if (!oldLines[line_1].IsIntersectionLineContained(oldLines[line_2]) &&
                    IntersectLine(oldLines[line_1].LineGeometry, oldLines[line_2].LineGeometry, ref intersectionPoint))
                {
                    oldLines[line_1].Intersections.Add(new Intersection(oldLines[line_2], intersectionPoint));
                    oldLines[line_2].Intersections.Add(new Intersection(oldLines[line_1], intersectionPoint));
                }
            }
        }

        foreach (InterLine line in oldLines)
        {
            List<Intersection> intersections = line.Intersections;

            // Sorting by distance from the start lets the pieces be built in order along the line.
            if (intersections.Count > 1)
                intersections.Sort(delegate (Intersection intersection1, Intersection intersection2)
                {
                    double dist1 = (intersection1.IntersectionPoint - line.LineGeometry.StartPoint).Length;
                    double dist2 = (intersection2.IntersectionPoint - line.LineGeometry.StartPoint).Length;

                    return dist1.CompareTo(dist2);
                });

            if (intersections.Count < 1) // Has no intersections?
            {
                newLines.Add(line);
                continue;
            }

            Point start = line.LineGeometry.StartPoint;

            for (int i_points = 0; i_points < intersections.Count; ++i_points)
            {
                Point end = intersections[i_points].IntersectionPoint;
                // A piece of 0.1 or less is not emitted and start does not move, so crossings that
                // nearly coincide merge. Example: a line from (0,0) to (10,0) with crossings at x
                // 4 and 4.05 yields the piece 0 to 4, and the 4.05 piece is skipped.
                if ((start - end).Length > MinDistance)
                {
                    newLines.Add(new InterLine(new LineGeometry(start, end)));
                    start = end;
                }
            }

            // The tail starts at the last sorted crossing even if that crossing was merged; in the
            // example it runs from 4.05 to 10. It is dropped when that crossing lies within 0.1 of
            // the end.
            Point end1 = intersections[intersections.Count - 1].IntersectionPoint;
            if ((end1 - line.LineGeometry.EndPoint).Length > MinDistance)
            {
                newLines.Add(new InterLine(new LineGeometry(end1, line.LineGeometry.EndPoint)));
            }
        }

        section.Stop();
        return newLines;
    }

    /// <summary>
    /// Approximates the crossings of two arbitrary geometries. Each outline is widened into a band
    /// 1 unit wide, the bands are intersected, and each separate overlap region becomes one point
    /// at the centre of its bounding box. Example: two lines crossing at (5,5) overlap in a small
    /// patch around it, giving (5,5). The brush has no effect on the widened shape.
    /// </summary>
    internal static List<Point> GetIntersectionPoints(Geometry geometry1, Geometry geometry2)
    {
        Geometry aGeometry1 = geometry1.GetWidenedPathGeometry(new Pen(Brushes.Red, 1.0));
        Geometry aGeometry2 = geometry2.GetWidenedPathGeometry(new Pen(Brushes.Red, 1.0));

        CombinedGeometry aCombinedGeometry = new CombinedGeometry(GeometryCombineMode.Intersect, aGeometry1, aGeometry2);
        // Flattening turns curves into line segments, so each figure's bounds can be taken.
        PathGeometry aGeometry = aCombinedGeometry.GetFlattenedPathGeometry();

        List<Point> points = aGeometry.Figures.Select(figure =>
        {
            Rect r = new PathGeometry(new[] { figure }).Bounds;
            return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }).ToList();

        return points;
    }

    /// <summary>
    /// Returns null when an argument is null, or when neither the polygon fill nor any of its inner
    /// regions overlaps the reference shape. Otherwise it splits the polygon, reference and
    /// inner-region outlines at their crossings and keeps only pieces whose midpoint lies in the
    /// polygon's fill.
    /// </summary>
    internal static IList<InterLine> CreateIntersectionLines(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics)
    {
        using (new TimingSection(typeof(GeometryHelper), 11, "CreateIntersectionLines", "CreateIntersectionLines"))
        {
            if (referenceShapePoints == null || polygonGraphics == null)
            {
                return null;
            }

            Geometry referenceShapeGeometry = GeometryHelper.GetGeometryFromPoints(referenceShapePoints);

            IList<Point> polygonPoints = polygonGraphics.GetPoints();
            Geometry polygonGeometry = GeometryHelper.GetGeometryFromPoints(polygonPoints);

            bool bHasIntersectionPoint = false;
            // Empty means the fills are disjoint, and NotCalculated is treated the same way; any
            // other detail counts as overlap.
            IntersectionDetail detail = polygonGeometry.FillContainsWithDetail(referenceShapeGeometry);
            if (detail != IntersectionDetail.Empty && detail != IntersectionDetail.NotCalculated)
            {
                bHasIntersectionPoint = true;
            }

            IList<ObservablePointCollection> innerRegionsPolygons = null;
            IHasInnerRegions innerRegionsPolygonGraphics = polygonGraphics as IHasInnerRegions;
            if (innerRegionsPolygonGraphics != null)
            {
                innerRegionsPolygons = innerRegionsPolygonGraphics.GetInnerRegionsPoints();

                // Inner regions are tested only when the outer polygon showed no overlap, but
                // their points are read either way for the segment list below.
                if (!bHasIntersectionPoint)
                {
                    foreach (ObservablePointCollection innerRegionsPolygon in innerRegionsPolygons)
                    {
                        Geometry innerRegionsPolygonGeometry = GeometryHelper.GetGeometryFromPoints(innerRegionsPolygon);
                        detail = innerRegionsPolygonGeometry.FillContainsWithDetail(referenceShapeGeometry);
                        if (detail != IntersectionDetail.Empty && detail != IntersectionDetail.NotCalculated)
                        {
                            bHasIntersectionPoint = true;
                            break;
                        }
                    }
                }
            }

            if (!bHasIntersectionPoint)
            {
                return null;
            }

            // All outlines go into one list, so IntersectLines can split each one against all the
            // others.
            IList<InterLine> lines = new List<InterLine>();
            GeometryHelper.GetLineSegmentsFromPolygon(polygonPoints, lines);
            GeometryHelper.GetLineSegmentsFromPolygon(referenceShapePoints, lines);

            if (innerRegionsPolygons != null)
            {
                foreach (ObservablePointCollection innerRegionsPolygon in innerRegionsPolygons)
                {
                    GeometryHelper.GetLineSegmentsFromPolygon(innerRegionsPolygon, lines);
                }
            }

            IList<InterLine> newLines = IntersectLines(lines);

            // Iterate over a copy, because removing from newLines while enumerating it would break
            // the foreach.
            var lineArray = new InterLine[newLines.Count];
            newLines.CopyTo(lineArray, 0);
            foreach (InterLine line in lineArray)
            {
                Point halfPoint = new Point((line.LineGeometry.StartPoint.X + line.LineGeometry.EndPoint.X)/2,
                                            (line.LineGeometry.StartPoint.Y + line.LineGeometry.EndPoint.Y)/2);
                // A piece is kept only if its midpoint lies inside the polygon's fill.
                if (!polygonGeometry.FillContains(halfPoint))
                {
                    newLines.Remove(line);
                }
            }

            // Links the surviving pieces whose end points nearly touch.
            CalculateIntersections(newLines);
            return newLines;
        }
    }

    /// <summary>
    /// Builds each line's links from end-point proximity. For each pair with i &lt; j, line i gets
    /// a link when CalculateEndPointMinDistance is under 0.1. When line j is reached later, it
    /// copies back every link that earlier lines hold to it, so each link ends up on both lines.
    /// </summary>
    internal static void CalculateIntersections(IList<InterLine> oldLines)
    {
        TimingSection section = new TimingSection(typeof(GeometryHelper), 16, "CalculateIntersections", "CalculateIntersections");

        for (int line_1 = 0; line_1 < oldLines.Count; ++line_1)
        {
            // Mirror step: every earlier line has already run the forward loop below, so its links
            // to this line exist by now.
            for (int line_2 = 0; line_2 < line_1; ++line_2)
            {
                foreach (Intersection intersection in oldLines[line_2].Intersections)
                {
                    // The object cast forces a reference comparison, bypassing any == operator
                    // defined on InterLine.
                    if ((object)intersection.IntersectionLine == oldLines[line_1])
                    {
                        oldLines[line_1].Intersections.Add(new Intersection(oldLines[line_2], intersection.IntersectionPoint));
                    }
                }
            }
            // Forward step covers only later lines, so each pair is measured once; Item2 is the
            // point stored with the link.
            for (int line_2 = line_1 + 1; line_2 < oldLines.Count; ++line_2)
            {
                Tuple<double, Point> minDistanceWithPoint = oldLines[line_1].CalculateEndPointMinDistance(oldLines[line_2]);
                if (minDistanceWithPoint.Item1 < MinDistance)
                {
                    oldLines[line_1].Intersections.Add(new Intersection(oldLines[line_2], minDistanceWithPoint.Item2));
                }
            }
        }

        section.Stop();
    }
}

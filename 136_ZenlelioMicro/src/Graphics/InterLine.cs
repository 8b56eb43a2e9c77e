/*
 * Models a line segment as a node in a graph of crossing segments. Each InterLine keeps
 * Intersection records naming the other line and the shared point. Callers fill Intersections and
 * may order them along the segment with SortIntersections. A walk then picks a start intersection
 * at an endpoint and repeatedly chooses the next one by the sign of a cross product, which sets
 * the turning direction. Points closer than minError count as one point for lookup and removal,
 * while a few checks compare points exactly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

using System.Windows.Media;

namespace Zenlelio.Micro.Graphics;

public class InterLine
{
  /// <summary>
  /// Distance under which two points count as equal in GetIntersectionsAt, RemoveIntersectionAt and
  /// FindNextIntersectionAt.
  /// </summary>
  private readonly double minError = 0.000001;
  private LineGeometry lineGeometry;
  private List<Intersection> intersections = new List<Intersection>();
  private List<Point> passedPoints;

  public InterLine(LineGeometry line)
  {
    lineGeometry = line;
  }

  public LineGeometry LineGeometry
  {
    get { return lineGeometry; }
    set { lineGeometry = value; }
  }

  public List<Intersection> Intersections
  {
    get { return intersections; }
    set { intersections = value; }
  }

  /// <summary>
  /// Created on first read; nothing here adds to it, so callers fill and use it.
  /// </summary>
  public List<Point> PassedPoints
  {
    get
    {
      if (passedPoints == null)
        passedPoints = new List<Point>();
      return passedPoints;
    }
  }

  /// <summary>
  /// Returns the endpoint farther from point, or the start on a tie, and returns point itself when
  /// there is no geometry. Example: segment (0,0)-(10,0) and point (1,0) give d1 = 1 and d2 = 9, so
  /// (10,0) is returned.
  /// </summary>
  public Point GetEndPoint(Point point)
  {
    if (lineGeometry != null)
    {
      var endPoint = lineGeometry.StartPoint;

      var d1 = Point.Subtract(lineGeometry.StartPoint, point).Length;
      var d2 = Point.Subtract(lineGeometry.EndPoint, point).Length;

      if (d1 < d2)
        endPoint = lineGeometry.EndPoint;
      return endPoint;
    }
    return point;
  }

  /// <summary>
  /// Tries all four endpoint pairs and returns the smallest distance with this line's endpoint from
  /// that pair; the first pair found wins a tie. Missing geometry on either side yields
  /// (double.MaxValue, (0,0)).
  /// </summary>
  public Tuple<double, Point> CalculateEndPointMinDistance(InterLine line)
  {
    if (line != null &&
       line.LineGeometry != null &&
       lineGeometry != null)
    {
      var points = new Point[] { lineGeometry.StartPoint, lineGeometry.EndPoint };
      var points2 = new Point[] { line.LineGeometry.StartPoint, line.LineGeometry.EndPoint };

      var minPoint = points[0];
      double minDistance = double.MaxValue;
      foreach (var point in points)
      {
        foreach (var point2 in points2)
        {
          var v = Point.Subtract(point, point2).Length;
          if (v < minDistance)
          {
            minDistance = v;
            minPoint = point;
          }
        }
      }
      return new Tuple<double, Point>(minDistance, minPoint);
    }
    return new Tuple<double, Point>(double.MaxValue, new Point());
  }

  /// <summary>
  /// Returns null when there is no geometry or list, and an empty list when nothing lies within
  /// minError of point.
  /// </summary>
  public IList<Intersection> GetIntersectionsAt(Point point)
  {
    if (lineGeometry != null && intersections != null)
    {
      IList<Intersection> result = new List<Intersection>();
      foreach (var intersection in intersections)
      {
        if (Point.Subtract(intersection.IntersectionPoint, point).Length < minError)
          result.Add(intersection);
      }
      return result;
    }
    return null;
  }

  /// <summary>
  /// Removes each intersection at point whose other line matches referenceLineGeometry in either
  /// direction, judged by summed endpoint distances under minError. The loop walks the separate
  /// list from GetIntersectionsAt, so removing from Intersections inside it does not disturb the
  /// iteration.
  /// </summary>
  public void RemoveIntersectionAt(Point point, LineGeometry referenceLineGeometry)
  {
    if (Intersections != null && referenceLineGeometry != null)
    {
      var currentIntersections = GetIntersectionsAt(point);
      if (currentIntersections != null)
      {
        foreach (var currentIntersection in currentIntersections)
        {
          // Same orientation is tested first, then the reversed one; only a match in neither case
          // skips removal.
          if (!(Point.Subtract(referenceLineGeometry.StartPoint, currentIntersection.IntersectionLine.LineGeometry.StartPoint).Length +
                Point.Subtract(referenceLineGeometry.EndPoint, currentIntersection.IntersectionLine.LineGeometry.EndPoint).Length < minError))
          {
            if (!(Point.Subtract(referenceLineGeometry.StartPoint, currentIntersection.IntersectionLine.LineGeometry.EndPoint).Length +
                  Point.Subtract(referenceLineGeometry.EndPoint, currentIntersection.IntersectionLine.LineGeometry.StartPoint).Length < minError))
            {
              continue;
            }
          }

          Intersections.Remove(currentIntersection);
        }
      }
    }
  }

  public bool IsIntersectionLineContained(InterLine line)
  {
    // InterLine defines no == operator, so this compares references.
    return intersections.Any(intersection => intersection.IntersectionLine == line);
  }

  public bool IsIntersectionPointContained(Point intersectionPoint)
  {
    // Exact Point equality, not the minError tolerance used elsewhere.
    return intersections.Any(intersection => intersection.IntersectionPoint == intersectionPoint);
  }

  /// <summary>
  /// Orders intersections by distance from StartPoint so they follow the segment from start to end;
  /// List.Sort is unstable, so equal distances may swap.
  /// </summary>
  public void SortIntersections()
  {
    if (Intersections.Count > 1)
    {
      Intersections.Sort(delegate (Intersection intersection1, Intersection intersection2)
      {
        var d1 = Point.Subtract(intersection1.IntersectionPoint, lineGeometry.StartPoint).Length;
        var d2 = Point.Subtract(intersection2.IntersectionPoint, lineGeometry.StartPoint).Length;

        return d1.CompareTo(d2);
      });
    }
  }

  /// <summary>
  /// Nearest intersection whose point is not exactly equal to point; null when the list is empty or
  /// every entry sits on point.
  /// </summary>
  public Intersection FindNextIntersectionNearTo(Point point)
  {
    if (Intersections.Count < 1)
      return null;

    var minDistance = double.MaxValue;
    Intersection intersection = null;
    foreach (var testIntersection in Intersections)
    {
      if (testIntersection.IntersectionPoint != point)
      {
        var d = Point.Subtract(testIntersection.IntersectionPoint, point).Length;
        if (d < minDistance)
        {
          minDistance = d;
          intersection = testIntersection;
        }
      }
    }
    return intersection;
  }

  /// <summary>
  /// Evaluates the turn at both endpoints and keeps the larger determinant when clockWise and the
  /// smaller otherwise, with the start winning ties. The result is null when that determinant is
  /// negative for clockwise or positive for counterclockwise. currentIntersectionPoint is set to
  /// the chosen endpoint in either case. An endpoint with no intersections gives (null, 0).
  /// Example, clockwise with 3 at start and -2 at end: the start is kept, 3 is not negative, so its
  /// intersection is returned.
  /// </summary>
  public Intersection FindStartIntersection(ref Point currentIntersectionPoint, bool clockWise)
  {
    if (lineGeometry == null)
      return null;

    var ct1 = FindNextIntersectionAt(lineGeometry.StartPoint, clockWise);
    var ct2 = FindNextIntersectionAt(lineGeometry.EndPoint, clockWise);

    Intersection intersection = null;
    intersection = ct1.Item1;
    var det = ct1.Item2;
    currentIntersectionPoint = lineGeometry.StartPoint;

    if (clockWise)
    {
      if (ct1.Item2 < ct2.Item2)
      {
        intersection = ct2.Item1;
        det = ct2.Item2;
        currentIntersectionPoint = lineGeometry.EndPoint;
      }
      if (det < 0.0)
        intersection = null;
    }
    else
    {
      if (ct1.Item2 > ct2.Item2)
      {
        intersection = ct2.Item1;
        det = ct2.Item2;
        currentIntersectionPoint = lineGeometry.EndPoint;
      }
      if (det > 0.0)
        intersection = null;
    }

    return intersection;
  }

  public Intersection FindNextIntersection(Point currentIntersectionPoint, bool clockWise)
  {
    var ct = FindNextIntersectionAt(currentIntersectionPoint, clockWise);
    return ct.Item1;
  }

  public Intersection FindNextIntersection(Point currentIntersectionPoint, LineGeometry referenceLine, bool clockWise)
  {
    // Needs at least two intersections; with exactly two, the one not exactly at
    // currentIntersectionPoint is returned without any geometry.
    if (referenceLine == null || Intersections.Count < 2)
      return null;

    if (intersections.Count == 2)
    {
      foreach (var candidate in Intersections)
      {
        if (candidate.IntersectionPoint != currentIntersectionPoint)
          return candidate;
      }
      return null;
    }

    var refVector = Point.Subtract(referenceLine.EndPoint, referenceLine.StartPoint);

    double minDistance = double.MaxValue;
    Intersection intersection = null;

    foreach (var testIntersection in Intersections)
    {
      var testVector = Point.Subtract(testIntersection.IntersectionPoint, currentIntersectionPoint);
      var cross = Vector.CrossProduct(refVector, testVector);
      // Keeps candidates where cross < 0 for clockWise or cross > 0 otherwise, and takes the
      // nearest. The entry at the current point has a zero vector, so its cross is 0 and it is
      // never chosen here.
      if ((clockWise && cross < 0) || (!clockWise && cross > 0))
      {
        double d = testVector.Length;
        if (d < minDistance)
        {
          minDistance = d;
          intersection = testIntersection;
        }
      }
    }

    // When no candidate lies on the wanted side, the nearest intersection on either side is used.
    if (intersection == null)
      intersection = FindNextIntersectionNearTo(currentIntersectionPoint);
    return intersection;
  }

  /// <summary>
  /// Same search as FindNextIntersection with clockWise false: only a positive cross product
  /// against referenceLine qualifies, with the same two-entry shortcut and nearest-point fallback.
  /// </summary>
  public Intersection FindNextIntersectionOnRightSide(Point currentIntersectionPoint, LineGeometry referenceLine)
  {
    if (referenceLine == null || Intersections.Count < 2)
      return null;

    if (intersections.Count == 2)
    {
      foreach (var candidate in Intersections)
      {
        if (candidate.IntersectionPoint != currentIntersectionPoint)
          return candidate;
      }
      return null;
    }

    var refVector = Point.Subtract(referenceLine.EndPoint, referenceLine.StartPoint);

    var minDistance = double.MaxValue;
    Intersection intersection = null;

    foreach (var testIntersection in Intersections)
    {
      var testVector = Point.Subtract(testIntersection.IntersectionPoint, currentIntersectionPoint);
      var cross = Vector.CrossProduct(refVector, testVector);
      if (cross > 0)
      {
        double d = testVector.Length;
        if (d < minDistance)
        {
          minDistance = d;
          intersection = testIntersection;
        }
      }
    }

    if (intersection == null)
      intersection = FindNextIntersectionNearTo(currentIntersectionPoint);
    return intersection;
  }

  /// <summary>
  /// Returns the intersection at currentIntersectionPoint with the largest cross product when
  /// clockWise, or the smallest otherwise, paired with that value; with none there it returns
  /// (null, 0).
  /// </summary>
  private Tuple<Intersection, double> FindNextIntersectionAt(Point currentIntersectionPoint, bool clockWise)
  {
    Intersection intersection = null;
    double det = 0.0;
    var currIntersections = GetIntersectionsAt(currentIntersectionPoint);

    if (currIntersections != null)
    {
      var minDeterminant = double.MaxValue;
      var maxDeterminant = double.MinValue;

      // p1 points along this segment into the current point: from end to start when at the start,
      // otherwise from start to end.
      Vector p1 = Point.Subtract(currentIntersectionPoint, lineGeometry.StartPoint).Length < minError
                     ? Point.Subtract(lineGeometry.StartPoint, lineGeometry.EndPoint)
                     : Point.Subtract(lineGeometry.EndPoint, lineGeometry.StartPoint);

      foreach (var currIntersection in currIntersections)
      {
        var point = currIntersection.IntersectionPoint;
        // p2 leaves the shared point along the other line, toward whichever of its endpoints is
        // not at that point.
        Vector p2 =
            Point.Subtract(point, currIntersection.IntersectionLine.lineGeometry.StartPoint).Length < minError
                ? Point.Subtract(currIntersection.IntersectionLine.lineGeometry.EndPoint, point)
                : Point.Subtract(currIntersection.IntersectionLine.lineGeometry.StartPoint, point);

        // Example: with p1 = (1,0), p2 = (0,1) gives 1 and p2 = (0,-1) gives -1, so clockWise
        // picks the first and the other direction picks the second.
        double determinant = Vector.CrossProduct(p1, p2);
        if (clockWise)
        {
          if (determinant > maxDeterminant)
          {
            maxDeterminant = determinant;
            det = maxDeterminant;
            intersection = currIntersection;
          }
        }
        else if (determinant < minDeterminant)
        {
          minDeterminant = determinant;
          det = minDeterminant;
          intersection = currIntersection;
        }
      }
    }
    return new Tuple<Intersection, double>(intersection, det);
  }
}

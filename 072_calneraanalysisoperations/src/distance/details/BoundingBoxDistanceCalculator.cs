/*
 * Measures signed distances between axis-aligned boxes and points, in micrometers, from the
 * coordinate fields of DistanceGeometry. CalculateDistance picks point-to-point, box-to-point or
 * box-to-box from the IsPoint flags. Overlapping boxes give zero, and a box or point enclosed by
 * another gives the gap to the nearest face, negative or positive depending on which side is
 * enclosed. The restrictTo2D flag only drops Z in the enclosed cases; separated shapes always use
 * the full 3D gap.
 */
using System;
using System.Linq;

using calnera.analysisoperations.distance.details;
using calnera.objectstore.math;
using calnera.units;

namespace calnera.analysisoperations.distance.details;

/// <summary>
/// Rebuilds the Length through Length.Meters from the absolute Value, so Value is treated as
/// meters.
/// </summary>
static class LengthExtensions
{
    public static Length Abs(this Length length)
        => Length.Meters(Math.Abs(length.Value));
}
static class BoundingBoxDistanceCalculator
{
    /// <summary>
    /// When the reference is the point its result is made non-negative, while a point subject
    /// inside the reference box keeps its negative sign; the box-to-point helper always takes the
    /// point first.
    /// </summary>
    public static Length CalculateDistance(DistanceGeometry reference, DistanceGeometry subject, bool restrictTo2D)
    {
        if (reference.IsPoint && subject.IsPoint)
        {
            return CalculateDistancePointToPoint(reference, subject);
        }
        else if (reference.IsPoint)
        {
            return CalculateDistanceBoundsToPoint(reference, subject, restrictTo2D).Abs();
        }
        else if (subject.IsPoint)
        {
            return CalculateDistanceBoundsToPoint(subject, reference, restrictTo2D);
        }
        else
        {
            return CalculateDistanceBoundsToBounds(reference, subject, restrictTo2D);
        }
    }

    /// <summary>
    /// Uses only the X1, Y1, Z1 corner of each shape and ignores restrictTo2D.
    /// </summary>
    public static Length CalculateDistancePointToPoint(DistanceGeometry reference, DistanceGeometry subject)
    {
        var dx = Math.Abs(reference.X1 - subject.X1);
        var dy = Math.Abs(reference.Y1 - subject.Y1);
        var dz = Math.Abs(reference.Z1 - subject.Z1);

        return Length.Micrometers(Math.Sqrt(dx * dx + dy * dy + dz * dz));
    }
    public static Length CalculateDistanceBoundsToPoint(DistanceGeometry point, DistanceGeometry geometry, bool restrictTo2D)
    {
        return Length.Micrometers(CalculateDistanceBoundsToPoint(point.AsPoint, geometry, restrictTo2D));
    }

    /// <summary>
    /// Returns a raw number in the geometry's coordinates, negative inside: box 0..10 on X and Y
    /// and 0..2 on Z with point (3,4,1) gives dx 3, dy 4, dz 1, so -1, or -3 in 2D.
    /// </summary>
    public static double CalculateDistanceBoundsToPoint(Point3D point, DistanceGeometry geometry, bool restrictTo2D)
    {
        if (IsInside(point, geometry))
        {
            var dx = Math.Min(Math.Abs(point.X - geometry.X1), Math.Abs(point.X - geometry.X2));
            var dy = Math.Min(Math.Abs(point.Y - geometry.Y1), Math.Abs(point.Y - geometry.Y2));
            var dz = Math.Min(Math.Abs(point.Z - geometry.Z1), Math.Abs(point.Z - geometry.Z2));
            if (restrictTo2D)
            {
                return -Math.Min(dx, dy);
            }
            return -Math.Min(dx, Math.Min(dy, dz));
        }
        else
        {
            // Outside, each axis contributes its gap beyond the nearer face, or zero when the
            // point lies within that axis; point (13,14,1) against the same box gives 3, 4, 0 and
            // distance 5.
            var dx = 0.0;
            var dy = 0.0;
            var dz = 0.0;

            if (point.X < geometry.X1)
            {
                dx = geometry.X1 - point.X;
            }
            else if (geometry.X2 < point.X)
            {
                dx = point.X - geometry.X2;
            }

            if (point.Y < geometry.Y1)
            {
                dy = geometry.Y1 - point.Y;
            }
            else if (geometry.Y2 < point.Y)
            {
                dy = point.Y - geometry.Y2;
            }

            if (point.Z < geometry.Z1)
            {
                dz = geometry.Z1 - point.Z;
            }
            else if (geometry.Z2 < point.Z)
            {
                dz = point.Z - geometry.Z2;
            }

            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public static Length CalculateDistanceBoundsToBounds(DistanceGeometry reference, DistanceGeometry subject, bool restrictTo2D)
    {
        return Length.Micrometers(CalculateDistanceBoundsToBoundsCore(reference, subject, restrictTo2D));
    }

    /// <summary>
    /// A reference enclosed by the subject (Contains) gives a positive face gap, a subject enclosed
    /// by the reference (IsContained) gives a negative one, and any other overlap gives zero.
    /// </summary>
    public static double CalculateDistanceBoundsToBoundsCore(DistanceGeometry reference, DistanceGeometry subject, bool restrictTo2D)
    {
        var overlapMode = DetermineOverlap(reference, subject);

        var dx = 0.0; var dy = 0.0; var dz = 0.0;
        var distance = 0.0;

        switch (overlapMode)
        {
            case OverlapMode.Intersect:
                distance = 0;
                break;
            case OverlapMode.Contains:
                // Each axis takes the smaller of its two face gaps, so the result is the thinnest
                // wall between the boxes.
                dx = Math.Min(Math.Abs(reference.X1 - subject.X1), Math.Abs(subject.X2 - reference.X2));
                dy = Math.Min(Math.Abs(reference.Y1 - subject.Y1), Math.Abs(subject.Y2 - reference.Y2));
                dz = Math.Min(Math.Abs(reference.Z1 - subject.Z1), Math.Abs(subject.Z2 - reference.Z2));
                if (restrictTo2D)
                {
                    distance = Math.Min(dx, dy);
                }
                else
                {
                    distance = Math.Min(dx, Math.Min(dy, dz));
                }
                break;
            case OverlapMode.IsContained:
                dx = Math.Min(Math.Abs(reference.X1 - subject.X1), Math.Abs(subject.X2 - reference.X2));
                dy = Math.Min(Math.Abs(reference.Y1 - subject.Y1), Math.Abs(subject.Y2 - reference.Y2));
                dz = Math.Min(Math.Abs(reference.Z1 - subject.Z1), Math.Abs(subject.Z2 - reference.Z2));
                if (restrictTo2D)
                {
                    distance = -Math.Min(dx, dy);
                }
                else
                {
                    distance = -Math.Min(dx, Math.Min(dy, dz));
                }
                break;
            case OverlapMode.None:
                // Only separated axes give a positive gap: reference X 0..2 and subject X 5..8
                // with Y and Z overlapping gives dx 3, dy 0, dz 0 and distance 3.
                dx = Math.Max(0, Math.Max(reference.X1, subject.X1) - Math.Min(reference.X2, subject.X2));
                dy = Math.Max(0, Math.Max(reference.Y1, subject.Y1) - Math.Min(reference.Y2, subject.Y2));
                dz = Math.Max(0, Math.Max(reference.Z1, subject.Z1) - Math.Min(reference.Z2, subject.Z2));

                distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);

                break;
        }

        return distance;
    }

    /// <summary>
    /// Bounds are inclusive, so a point on a face counts as inside and gets distance zero.
    /// </summary>
    static bool IsInside(Point3D point, DistanceGeometry bounds)
    {
        if (point.X < bounds.X1 || bounds.X2 < point.X)
        {
            return false;
        }
        if (point.Y < bounds.Y1 || bounds.Y2 < point.Y)
        {
            return false;
        }
        if (point.Z < bounds.Z1 || bounds.Z2 < point.Z)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Any axis on which the boxes are disjoint gives None; touching faces with equal coordinates
    /// do not count as disjoint and fall through to Intersect.
    /// </summary>
    static OverlapMode DetermineOverlap(DistanceGeometry reference, DistanceGeometry subject)
    {
        if (reference.X2 < subject.X1)
        {
            return OverlapMode.None;
        }
        if (subject.X2 < reference.X1)
        {
            return OverlapMode.None;
        }

        if (reference.Y2 < subject.Y1)
        {
            return OverlapMode.None;
        }
        if (subject.Y2 < reference.Y1)
        {
            return OverlapMode.None;
        }

        if (reference.Z2 < subject.Z1)
        {
            return OverlapMode.None;
        }
        if (subject.Z2 < reference.Z1)
        {
            return OverlapMode.None;
        }

        // Nesting must be strict in X and Y but allows equal Z bounds, so boxes sharing one Z slab
        // can still nest; this first branch means the subject lies within the reference.
        if (reference.X1 < subject.X1 && subject.X2 < reference.X2 &&
            reference.Y1 < subject.Y1 && subject.Y2 < reference.Y2 &&
            reference.Z1 <= subject.Z1 && subject.Z2 <= reference.Z2)
        {
            return OverlapMode.IsContained;
        }
        else if (subject.X1 < reference.X1 && reference.X2 < subject.X2 &&
            subject.Y1 < reference.Y1 && reference.Y2 < subject.Y2 &&
            subject.Z1 <= reference.Z1 && reference.Z2 <= subject.Z2)
        {
            return OverlapMode.Contains;
        }
        return OverlapMode.Intersect;
    }
}

/*
 * Decides colocalization from a bounding-box distance and refines it with the polygon surface
 * distance only when needed. When both geometries are single planes on the same plane, both
 * searches run in 2D. The surface search is skipped if the box distance already exceeds
 * AbsoluteMaximumDistance or neither side has polygons; either result goes through FromDistance.
 */
using calnera.analysisoperations.distance.details;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using calnera.units;
// using Distance = calnera.units.Distance; (calnera.units has no Distance; the alias is not used)

namespace calnera.analysisoperations.distance.details;

internal class MinimumHausdorffDistanceMeasure : DistanceMeasure
{
    public MinimumHausdorffDistanceMeasure(Length minDistance, Length maxDistance, bool inRange) : base(minDistance, maxDistance, inRange)
    {
    }

    public override DistanceInRange Colocalized(DistanceGeometry reference, DistanceGeometry subject, ICancelMonitor monitor)
    {
        var bothInSamePlane = reference.IsSinglePlane && subject.IsSinglePlane && IsOnSamePlane(reference, subject);
        var bbDistance = BoundingBoxDistanceCalculator.CalculateDistance(reference, subject, bothInSamePlane);

        if (this.NeedToCalculateSurfaceDistance(bbDistance, reference, subject))
        {
            Length distance = MinimumHausdorffDistanceCalculator.CalculateDistance(reference, subject, this.AbsoluteMaximumDistance, restrictTo2D: bothInSamePlane, monitor.Token);
            return this.FromDistance(distance);
        }

        return this.FromDistance(bbDistance);
    }

    /// <summary>
    /// Two points match on equal Z1. A point matches another geometry when its Z1 lies within that
    /// geometry's Z1..Z2, both ends included. Two non-point geometries match only on equal Z1.
    /// </summary>
    public static bool IsOnSamePlane(DistanceGeometry reference, DistanceGeometry subject)
    {
        if (reference.IsPoint && subject.IsPoint && reference.Z1 == subject.Z1)
            return true;

        if (reference.IsPoint)
            return IsPointOnSamePlane(subject, reference);

        if (subject.IsPoint)
            return IsPointOnSamePlane(reference, subject);
            
        return reference.Z1 == subject.Z1;
    }

    public static bool IsPointOnSamePlane(DistanceGeometry plane, DistanceGeometry point)
    {
        if (point.Z1 < plane.Z1)
            return false;

        if (plane.Z2 < point.Z1)
            return false;

        return true;
    }

    private bool NeedToCalculateSurfaceDistance(Length distance, DistanceGeometry reference,
        DistanceGeometry subject)
    {
        // A box distance above the limit is used as the result without a surface search.
        if (distance.Value > this.AbsoluteMaximumDistance.Value)
            return false;

        if (reference.Polygons is not null && reference.Polygons.Length > 0)
            return true;

        if (subject.Polygons is not null && subject.Polygons.Length > 0)
            return true;

        return false;
    }
}

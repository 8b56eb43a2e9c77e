/*
 * Defines the signed distance result and the base measure that classifies a distance against a
 * configured interval. Subclasses compute the raw distance in Colocalized and call FromDistance to
 * set InRange. The derived maxima bound how far callers search.
 */
namespace calnera.analysisoperations.distance.details;

using System;
using calnera.ImageAbstraction;
using calnera.units;

internal struct DistanceInRange
{
    public readonly bool InRange { get; }
    public readonly Length Distance;
    /// <summary>
    /// Tie checks compare this magnitude, so -2 and 2 count as equally far.
    /// </summary>
    public double AbsoluteDistance => Math.Abs(Distance.Value);

    public DistanceInRange(bool inRange, Length distance)
    {
        InRange = inRange;
        Distance = distance;
    }
    
    public static readonly DistanceInRange Zero = new(false, Length.Zero);
}

internal abstract class DistanceMeasure
{
    public Length MinimumDistance { get; }
    public Length MaximumDistance { get; }
    public Length MaximumPositiveDistance { get; }
    public Length AbsoluteMaximumDistance { get; }
    public bool InRange { get; }

    protected DistanceMeasure(Length minDistance, Length maxDistance, bool inRange)
    {
        MinimumDistance = minDistance;
        MaximumDistance = maxDistance;
        // Example: min -3 and max 2 give AbsoluteMaximumDistance 3 and MaximumPositiveDistance 2.
        // When inRange is false, both are infinite, so the octree search that uses them is not
        // limited.
        if (inRange)
        {
            AbsoluteMaximumDistance = Length.Meters(Math.Max(Math.Abs(minDistance.Value), Math.Abs(maxDistance.Value)));
            MaximumPositiveDistance = Length.Meters(Math.Max(0, maxDistance.Value));
        }
        else
        {
            AbsoluteMaximumDistance = Length.Infinity;
            MaximumPositiveDistance = Length.Infinity;
        }
            
        InRange = inRange;
    }
        
    public abstract DistanceInRange Colocalized(DistanceGeometry reference, DistanceGeometry subject, ICancelMonitor monitor);

    /// <summary>
    /// The interval bounds are inclusive. When InRange is false the flag inverts: distances below
    /// MinimumDistance or above MaximumDistance are marked in range, and those inside the interval
    /// are not.
    /// </summary>
    protected DistanceInRange FromDistance(Length distance)
    {
        if (distance < MinimumDistance)
            // not in range
            return new DistanceInRange(!InRange, distance);
        if (distance > MaximumDistance)
            // not in range
            return new DistanceInRange(!InRange, distance);
        return new DistanceInRange(InRange, distance);
    }
}

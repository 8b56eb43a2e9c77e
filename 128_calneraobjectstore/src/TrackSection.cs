/*
 * Holds tracked spots, each a position with a time step T and an id, grouped into sections whose
 * spot arrays are kept sorted by T, plus connections between sections and a list type for
 * sections. Spot equality allows a small relative tolerance on coordinates but needs T and Id to
 * match exactly, and the hash uses only T and Id, so equal spots always hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace calnera.objectstore;

[DebuggerDisplay("X={X}, Y={Y}, Z={Z}, T={T}, Id={Id}")]
public struct TrackSpot
{
    public double X, Y, Z;
    public int T;
    public long Id;

    private static bool EpsilonEquals(double left, double right)
    {
        var threshold = Math.Max(
            float.Epsilon,
            Math.Min(left, right) * 0.001);

        var difference = Math.Abs(left - right);
        return difference <= threshold;
    }

    public static bool operator ==(TrackSpot left, TrackSpot right)
    {
        return EpsilonEquals(left.X, right.X) &&
               EpsilonEquals(left.Y, right.Y) &&
               EpsilonEquals(left.Z, right.Z) && left.T == right.T && left.Id == right.Id;
    }

    public static bool operator !=(TrackSpot left, TrackSpot right)
    {
        return !(left == right);
    }

    public override bool Equals(object? obj)
    {
        if (!(obj is TrackSpot p))
            return false;

        return this == p;
    }

    public override int GetHashCode()
    {
        return T.GetHashCode() ^ Id.GetHashCode();
    }
}

[DebuggerDisplay("{Id}")]
public class TrackSection
{
    internal TrackSection(int id)
    {
        Id = id;
        Spots = [];
    }

    public int Id { get; }

    public TrackSpot[] Spots { get; private set; }

    /// <summary>
    /// Merges the new spots and re-sorts by T; OrderBy is stable, so spots with equal T keep
    /// existing-then-new order.
    /// </summary>
    public void AddSpots(TrackSpot[] spots)
    {
        Spots = Spots
            .Concat(spots)
            .OrderBy(spot => spot.T)
            .ToArray();
    }

    public void RemoveSpots(TrackSpot[] spots)
    {
        // Except uses the tolerant equality and returns distinct spots, so equal remaining spots
        // collapse to one; T order is kept.
        Spots = Spots.Except(spots).ToArray();
    }

    public void SetSpots(TrackSpot[] spots, bool ordered = false)
    {
        if (spots == null)
        {
            Spots = [];
        }
        else if (ordered)
        {
            // The caller's array is kept as given, with no copy or sort check.
            Spots = spots;
        }
        else
        {
            Spots = spots
                .OrderBy(spot => spot.T)
                .ToArray();
        }
    }
}

[DebuggerDisplay("{From.Id}-{To.Id}")]
public class TrackConnection
{
    public TrackSection From { get; set; }

    public TrackSection To { get; set; }
}

internal class TrackSectionList : List<TrackSection>, ITrackSectionList
{
    public TrackSectionList()
    {

    }

    public TrackSectionList(IEnumerable<TrackSection> items) : base(items)
    {

    }
}

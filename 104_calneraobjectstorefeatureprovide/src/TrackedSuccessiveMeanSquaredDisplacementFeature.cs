/*
 * Computes the successive mean squared displacement of a single tracked object within its track.
 * The record holds X, Y, Z and total values, each tagged as an area with an index from 0 to 3, and
 * returns them by index as doubles or as invariant-culture text. The descriptor accepts object
 * types 10 and 30. It finds the track that owns the object, loads that track's graph and asks it
 * for the value belonging to this object.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Globalization;

using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public record TrackedSuccessiveMeanSquaredDisplacementFeature : IFeature
{
    [AreaFeatureMember("X Displacement", 0)]
    public double X { get; init; }

    [AreaFeatureMember("Y Displacement", 1)]
    public double Y { get; init; }

    [AreaFeatureMember("Z Displacement", 2)]
    public double Z { get; init; }

    [AreaFeatureMember("Total Displacement", 3)]
    public double Total { get; init; }

    /// <summary>
    /// The record has no integer members, so every index throws.
    /// </summary>
    public long? GetInt64Value(int index) => throw new ArgumentOutOfRangeException(nameof(index));

    public double GetDoubleValue(int index)
    {
        return index switch
        {
            0 => X,
            1 => Y,
            2 => Z,
            3 => Total,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }

    public string? GetStringValue(int index)
    {
        return index switch
        {
            0 => X.ToString(CultureInfo.InvariantCulture),
            1 => Y.ToString(CultureInfo.InvariantCulture),
            2 => Z.ToString(CultureInfo.InvariantCulture),
            3 => Total.ToString(CultureInfo.InvariantCulture),
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }
}

public class TrackedSuccessiveMeanSquaredDisplacementFeatureDescriptor : FeatureDescriptor<TrackedSuccessiveMeanSquaredDisplacementFeature>
{
    public const string ID = "calnera.analysis.feature.tracked.successive-mean-squared-displacement";

    public TrackedSuccessiveMeanSquaredDisplacementFeatureDescriptor() :
      base(ID, "Successive Mean Squared Displacement")
    {
    }

    public override string Group => @"Tracked Objects";

    public override ObjectParts GetRequiredParts() => ObjectParts.Mask;

    public override bool IsObjectSupported(byte objectTypeID)
    {
        return objectTypeID switch
        {
            10 => true,
            30 => true,
            _ => false,
        };
    }

    public override TrackedSuccessiveMeanSquaredDisplacementFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // Only the first parent track is used; an empty parent list makes FirstOrDefault return 0.
        var trackId = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();

        // A track id of 0 therefore means the object belongs to no track, and no feature is
        // produced.
        if (trackId == 0)
            return null;

        var graph = TrackGraphLoader.Load(context, trackId);
        if (graph == null)
            return null;

        // The graph covers the whole track, so the object id is passed on to select this object's
        // entry within it.
        return graph.CalculateSuccessiveMeanSquaredDisplacement(objectId);
    }
}

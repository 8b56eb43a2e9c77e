/*
 * Holds three length values for a track: minimum, maximum and sum. The descriptor accepts objects
 * of type ID 40 and needs their central and contour parts. CreateInstance loads a track graph
 * through TrackGraphLoader and lets the graph compute the record. Indices 0 to 2 map to these
 * values in GetDoubleValue and, as invariant-culture text, in GetStringValue.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;
using System;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Holds the track length values
    /// </summary>
    [GenerateIndexAccessor]
    public record TrackLengthFeature : IFeature
    {
        /// <summary>
        /// These indices must match the switch arms in both accessors below.
        /// </summary>
        [LengthFeatureMember("Length (Min)", 0)]
        public double Min { get; init; }
        [LengthFeatureMember("Length (Max)", 1)]
        public double Max { get; init; }
        [LengthFeatureMember("Length (Sum)", 2)]
        public double Sum { get; init; }

        /// <summary>
        /// None of the values is an integer, so every index throws.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        /// <summary>
        /// For example, index 2 returns Sum, while index 3 or a negative index throws.
        /// </summary>
        public double GetDoubleValue(int index) => index switch
        {
            0 => this.Min,
            1 => this.Max,
            2 => this.Sum,
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };

        /// <summary>
        /// Invariant culture gives the same decimal separator no matter which culture the caller
        /// runs under.
        /// </summary>
        public string? GetStringValue(int index) => index switch
        {
            0 => this.Min.ToString(System.Globalization.CultureInfo.InvariantCulture),
            1 => this.Max.ToString(System.Globalization.CultureInfo.InvariantCulture),
            2 => this.Sum.ToString(System.Globalization.CultureInfo.InvariantCulture),
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };

    }

    public class TrackLengthFeatureDescriptor : FeatureDescriptor<TrackLengthFeature>
    {
        public const string ID = "calnera.analysis.features.track.length";

        public TrackLengthFeatureDescriptor() : base(ID, "Track Length")
        {
        }
        public override string Group => "Tracks";

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Central | ObjectParts.Contour;
        }

        public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == 40;

        public override TrackLengthFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var trackGraph = TrackGraphLoader.Load(context, objectId);
            // A graph that fails to load yields no feature instead of zero lengths.
            if (trackGraph is null)
                return null;
            // The graph computes the minimum, maximum and sum and returns the record itself.
            return trackGraph.CalculateLength();
        }
    }
}

/*
 * Holds sixteen length values describing a track's displacement: minimum, maximum, mean and
 * standard deviation of the X, Y, Z and total components. The descriptor accepts objects of type
 * ID 40 and needs their central and contour parts. CreateInstance loads a track graph through
 * TrackGraphLoader and hands the whole calculation to that graph, which returns the finished
 * record. The record's accessors map indices to properties in the same order as the member
 * attributes, returning numbers from GetDoubleValue and invariant-culture text from
 * GetStringValue.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.graph;
using System;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public record TrackDisplacementFeature : IFeature
    {
        /// <summary>
        /// Indices form four blocks of four: minimum 0–3, maximum 4–7, mean 8–11 and standard
        /// deviation 12–15. Each block is ordered X, Y, Z, total, so index 9 is AvgY and index 15
        /// is SDTotal.
        /// </summary>
        [LengthFeatureMember("X (Min)", 0)]
        public double MinX { get; init; }
        [LengthFeatureMember("Y (Min)", 1)]
        public double MinY { get; init; }
        [LengthFeatureMember("Z (Min)", 2)]
        public double MinZ { get; init; }
        [LengthFeatureMember("Total (Min)", 3)]
        public double MinTotal { get; init; }

        [LengthFeatureMember("X (Max)", 4)]
        public double MaxX { get; init; }
        [LengthFeatureMember("Y (Max)", 5)]
        public double MaxY { get; init; }
        [LengthFeatureMember("Z (Max)", 6)]
        public double MaxZ { get; init; }
        [LengthFeatureMember("Total (Max)", 7)]
        public double MaxTotal { get; init; }

        [LengthFeatureMember("X (Mean)", 8)]
        public double AvgX { get; init; }
        [LengthFeatureMember("Y (Mean)", 9)]
        public double AvgY { get; init; }
        [LengthFeatureMember("Z (Mean)", 10)]
        public double AvgZ { get; init; }
        [LengthFeatureMember("Total (Mean)", 11)]
        public double AvgTotal { get; init; }

        [LengthFeatureMember("X (SD)", 12)]
        public double SDX { get; init; }
        [LengthFeatureMember("Y (SD)", 13)]
        public double SDY { get; init; }
        [LengthFeatureMember("Z (SD)", 14)]
        public double SDZ { get; init; }
        [LengthFeatureMember("Total (SD)", 15)]
        public double SDTotal { get; init; }


        /// <summary>
        /// No member holds an integer, so every index throws here.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            // These arms must stay in step with the attribute indices above. A new member needs a
            // matching arm here and in GetStringValue, or reading it throws
            // ArgumentOutOfRangeException.
            return index switch
            {
                0 => this.MinX,
                1 => this.MinY,
                2 => this.MinZ,
                3 => this.MinTotal,

                4 => this.MaxX,
                5 => this.MaxY,
                6 => this.MaxZ,
                7 => this.MaxTotal,

                8 => this.AvgX,
                9 => this.AvgY,
                10 => this.AvgZ,
                11 => this.AvgTotal,

                12 => this.SDX,
                13 => this.SDY,
                14 => this.SDZ,
                15 => this.SDTotal,

                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public string? GetStringValue(int index)
        {
            // Invariant culture keeps the decimal point fixed whatever the current culture is, so
            // 1.5 is written as "1.5" and never as "1,5". That keeps the text parseable the same
            // way everywhere.
            return index switch
            {
                0 => this.MinX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                1 => this.MinY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                2 => this.MinZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
                3 => this.MinTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),

                4 => this.MaxX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                5 => this.MaxY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                6 => this.MaxZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
                7 => this.MaxTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),

                8 => this.AvgX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                9 => this.AvgY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                10 => this.AvgZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
                11 => this.AvgTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),

                12 => this.SDX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                13 => this.SDY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                14 => this.SDZ.ToString(System.Globalization.CultureInfo.InvariantCulture),
                15 => this.SDTotal.ToString(System.Globalization.CultureInfo.InvariantCulture),

                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }

    public class TrackDisplacementFeatureDescriptor : FeatureDescriptor<TrackDisplacementFeature>
    {
        public const string ID = "calnera.analysis.features.track.displacement";

        public TrackDisplacementFeatureDescriptor() : base(ID, "Track Displacement")
        {
        }
        public override string Group => "Tracks";

        public override ObjectParts GetRequiredParts()
        {
            // The two part flags are combined bitwise, so both the central and the contour parts
            // are requested for the object.
            return ObjectParts.Central | ObjectParts.Contour;
        }

        public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == 40;

        public override TrackDisplacementFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // When no graph can be loaded, the method returns null rather than a record of zeros.
            // Callers must therefore read null as "no value" instead of as zero displacement.
            var trackGraph = TrackGraphLoader.Load(context, objectId);
            if (trackGraph == null)
                return null;
            // The graph computes all sixteen statistics itself and returns the populated record
            // directly.
            return trackGraph.CalculateDisplacement();
        }
    }
}

/*
 * Computes per-trace spine length statistics: for each spine head attached to a non-spine trace
 * component of the selected type, the neck length and head length are summed into one spine
 * length. The descriptor loads the total trace and augments it once. It then passes each
 * qualifying connection to the neck helper in SpineNeckStatisticsFeatureDescriptor and its end
 * node to the head helper in SpineHeadStatisticsFeatureDescriptor. Each sum is fed into a single
 * aggregator whose min, max, mean and SD fill the four record members. Cancellation at any step
 * yields null rather than a partial result.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.features;
using calnera.objectstore.trace;
using calnera.units;
using System.Globalization;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Holds four length values whose attribute indices 0 to 3 must stay in step with the switch
    /// cases in GetDoubleValue and GetStringValue.
    /// </summary>
    [GenerateIndexAccessor]
    public record SpineLengthFeature : IFeature
    {
        [LengthFeatureMember("Spine Length (Min)", 0)]
        public double LengthMin { get; init; }

        [LengthFeatureMember("Spine Length (Max)", 1)]
        public double LengthMax { get; init; }

        [LengthFeatureMember("Spine Length (Mean)", 2)]
        public double LengthAvg { get; init; }

        [LengthFeatureMember("Spine Length (SD)", 3)]
        public double LengthSD { get; init; }

        #region IFeatureValues

        /// <summary>
        /// No member is an integer, so every index is rejected here.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        /// <summary>
        /// Index 0 is the minimum, 1 the maximum, 2 the mean and 3 the SD, matching the
        /// LengthFeatureMember indices; anything else throws.
        /// </summary>
        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 0: return LengthMin;
                case 1: return LengthMax;
                case 2: return LengthAvg;
                case 3: return LengthSD;

                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }


        }

        /// <summary>
        /// Invariant culture keeps the decimal point fixed regardless of the thread culture, so 0.5
        /// is written as "0.5" and never as "0,5".
        /// </summary>
        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0: return LengthMin.ToString(CultureInfo.InvariantCulture);
                case 1: return LengthMax.ToString(CultureInfo.InvariantCulture);
                case 2: return LengthAvg.ToString(CultureInfo.InvariantCulture);
                case 3: return LengthSD.ToString(CultureInfo.InvariantCulture);

                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }

        }

        #endregion IFeatureValues
    }

    public class SpineLengthFeatureDescriptor : FeatureDescriptor<SpineLengthFeature>
    {
        public const string ID = "calnera.analysis.features.neuron.spine-length";

        /// <summary>
        /// This constructor sets neither Type nor Categories, so MatchesComponent compares against
        /// the default SemanticType value.
        /// </summary>
        public SpineLengthFeatureDescriptor() : base(ID, "Spine Length (Total)") { }

        public SpineLengthFeatureDescriptor(SemanticType type)
            : base(GetFeatureId(ID, type), GetFeatureName(type))
        {
            Type = type;
            Categories = ["Advanced"];
        }

        public override string Group => "Traces";

        public SemanticType Type { get; }

        /// <summary>
        /// For SemanticType.Dendrite this yields ID followed by "[Dendrite]", so each variant gets
        /// its own identifier.
        /// </summary>
        private static string GetFeatureId(string baseId, SemanticType type) => baseId + "[" + Enum.GetName(typeof(SemanticType), type) + "]";

        /// <summary>
        /// DendriteOrAxon is shown as "Neurite"; every other type uses its enum name.
        /// </summary>
        private static string GetFeatureName(SemanticType type)
            => type == SemanticType.DendriteOrAxon
                ? "Spine Length (Neurite)"
                : $"Spine Length ({Enum.GetName(typeof(SemanticType), type)})";

        /// <summary>
        /// Registers three typed variants; no SemanticType.All variant is registered here.
        /// </summary>
        public static void RegisterVariants(FeatureRegistry featureRegistry)
        {
            featureRegistry.RegisterFeature(new SpineLengthFeatureDescriptor(SemanticType.DendriteOrAxon));
            featureRegistry.RegisterFeature(new SpineLengthFeatureDescriptor(SemanticType.Dendrite));
            featureRegistry.RegisterFeature(new SpineLengthFeatureDescriptor(SemanticType.Axon));
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Core;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == (byte)ObjectType.Trace)
                return true;

            return false;
        }

        public override SpineLengthFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var trace = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.Total);

            // A trace that cannot be loaded produces no feature at all, unlike an empty trace,
            // which produces the NaN record below.
            if (trace == null)
                return null;

            var aggregatorTotalLength = new DoubleAggregator();
            var pixelSize = context.GetPixelSize(trace.TraceObject);
            // Augmented once and shared by both helper calls for every connection.
            var augmentedTrace = AugmentedTrace.AugmentTrace(trace.Trace);
            foreach (var connection in trace.Trace.ComponentConnections)
            {
                if (token.IsCancellationRequested)
                    return null;

                if (!MatchesComponent(connection.StartComponent))
                    continue;

                // Only connections that end in a spine head are counted, so each spine contributes
                // at most one value per connection.
                if (connection.EndComponent.Type != SemanticType.SpineHead)
                    continue;

                // Only the neck length is kept; the width aggregator is discarded.
                SpineNeckStatisticsFeatureDescriptor.GetNeckStatistics(augmentedTrace, connection, pixelSize, out _, out var neckLength);

                if (token.IsCancellationRequested)
                    return null;

                // The head helper takes the end node and the token, so it can stop early; the
                // following check then aborts the whole feature.
                SpineHeadStatisticsFeatureDescriptor.GetHeadStatistics(augmentedTrace, connection.EndNode, pixelSize, out _, out var headLength, token);

                if (token.IsCancellationRequested)
                    return null;

                // The neck and head lengths are added, so a neck of 0.4 and a head of 0.6 give one
                // spine length of 1.0.
                aggregatorTotalLength.Aggregate(neckLength + headLength);
            }

            if (aggregatorTotalLength.Finish())
            {
                // The raw aggregated values are passed through Length.Micrometers and stored as
                // its Value.
                return new SpineLengthFeature
                {
                    LengthAvg = Length.Micrometers(aggregatorTotalLength.Avg).Value,
                    LengthMax = Length.Micrometers(aggregatorTotalLength.Max).Value,
                    LengthMin = Length.Micrometers(aggregatorTotalLength.Min).Value,
                    LengthSD = Length.Micrometers(aggregatorTotalLength.SD).Value
                };
            }

            // When Finish returns false, for example when no connection matched, all four members
            // are NaN.
            return new SpineLengthFeature
            {
                LengthAvg = double.NaN,
                LengthMax = double.NaN,
                LengthMin = double.NaN,
                LengthSD = double.NaN
            };
        }

        /// <summary>
        /// Spine parts themselves never match. Any other component matches when Type is All;
        /// otherwise it must equal Type exactly.
        /// </summary>
        private bool MatchesComponent(TraceComponent component)
        {
            // filter for actual spine objects
            if (component.Type == SemanticType.SpineBaseOrNeckOrBody || component.Type == SemanticType.SpineHead)
            {
                return false;
            }

            if (Type == SemanticType.All)
                return true;

            return component.Type == Type;
        }
    }
}

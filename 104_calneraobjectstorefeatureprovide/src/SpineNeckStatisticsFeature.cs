/*
 * Computes neck length and neck width statistics for the spines of a trace, and supplies the neck
 * helper that SpineLengthFeatureDescriptor also calls. For each connection from a non-spine
 * component of the selected type to a spine head, GetNeckStatistics derives the neck length and a
 * weighted radius aggregator from the connecting edge. In CreateInstance, each neck's length goes
 * into one aggregator. The largest and smallest radius of each neck go into two others, and those
 * two are later doubled into widths. Cancellation returns null. Missing data is reported as NaN,
 * either for all twelve members or for the eight width members only.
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
    /// Twelve doubles in groups of four (min, max, mean, SD) for length, minimum width and maximum
    /// width; the attribute indices 0 to 11 must match both switch statements.
    /// </summary>
    [GenerateIndexAccessor]
    public record SpineNeckStatisticsFeature : IFeature
    {
        [LengthFeatureMember("Neck Length (Min)", 0)]
        public double LengthMin { get; init; }

        [LengthFeatureMember("Neck Length (Max)", 1)]
        public double LengthMax { get; init; }

        [LengthFeatureMember("Neck Length (Mean)", 2)]
        public double LengthAvg { get; init; }

        [LengthFeatureMember("Neck Length (SD)", 3)]
        public double LengthSD { get; init; }

        [LengthFeatureMember("Neck Min Width (Min)", 4)]
        public double MinWidthMin { get; init; }

        [LengthFeatureMember("Neck Min Width (Max)", 5)]
        public double MinWidthMax { get; init; }

        [LengthFeatureMember("Neck Min Width (Mean)", 6)]
        public double MinWidthAvg { get; init; }

        [LengthFeatureMember("Neck Min Width (SD)", 7)]
        public double MinWidthSD { get; init; }

        [LengthFeatureMember("Neck Max Width (Min)", 8)]
        public double MaxWidthMin { get; init; }

        [LengthFeatureMember("Neck Max Width (Max)", 9)]
        public double MaxWidthMax { get; init; }

        [LengthFeatureMember("Neck Max Width (Mean)", 10)]
        public double MaxWidthAvg { get; init; }

        [LengthFeatureMember("Neck Max Width (SD)", 11)]
        public double MaxWidthSD { get; init; }

        #region IFeatureValues

        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        /// <summary>
        /// Index 0 to 3 are length, 4 to 7 minimum width and 8 to 11 maximum width; other indices
        /// throw.
        /// </summary>
        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 0: return LengthMin;
                case 1: return LengthMax;
                case 2: return LengthAvg;
                case 3: return LengthSD;
                case 4: return MinWidthMin;
                case 5: return MinWidthMax;
                case 6: return MinWidthAvg;
                case 7: return MinWidthSD;
                case 8: return MaxWidthMin;
                case 9: return MaxWidthMax;
                case 10: return MaxWidthAvg;
                case 11: return MaxWidthSD;

                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }

        }

        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0: return LengthMin.ToString(CultureInfo.InvariantCulture);
                case 1: return LengthMax.ToString(CultureInfo.InvariantCulture);
                case 2: return LengthAvg.ToString(CultureInfo.InvariantCulture);
                case 3: return LengthSD.ToString(CultureInfo.InvariantCulture);
                case 4: return MinWidthMin.ToString(CultureInfo.InvariantCulture);
                case 5: return MinWidthMax.ToString(CultureInfo.InvariantCulture);
                case 6: return MinWidthAvg.ToString(CultureInfo.InvariantCulture);
                case 7: return MinWidthSD.ToString(CultureInfo.InvariantCulture);
                case 8: return MaxWidthMin.ToString(CultureInfo.InvariantCulture);
                case 9: return MaxWidthMax.ToString(CultureInfo.InvariantCulture);
                case 10: return MaxWidthAvg.ToString(CultureInfo.InvariantCulture);
                case 11: return MaxWidthSD.ToString(CultureInfo.InvariantCulture);

                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }

        }

        #endregion IFeatureValues
    }

    public class SpineNeckStatisticsFeatureDescriptor : FeatureDescriptor<SpineNeckStatisticsFeature>
    {
        public const string ID = "calnera.analysis.features.neuron.spine-neck-statistics";

        /// <summary>
        /// The untyped constructor is only Experimental, while the typed variants are also marked
        /// Advanced.
        /// </summary>
        public SpineNeckStatisticsFeatureDescriptor() : base(ID, "Spine Neck Statistics (Total)")
        {
            Categories = ["Experimental"];
        }

        public SpineNeckStatisticsFeatureDescriptor(SemanticType type)
            : base(GetFeatureId(ID, type), GetFeatureName(type))
        {
            Type = type;
            Categories = ["Advanced", "Experimental"];
        }

        public SemanticType Type { get; }

        public override string Group => "Traces";

        private static string GetFeatureId(string baseId, SemanticType type) => baseId + "[" + Enum.GetName(typeof(SemanticType), type) + "]";

        private static string GetFeatureName(SemanticType type)
            => type == SemanticType.DendriteOrAxon
                ? "Spine Neck Statistics (Neurite)"
                : $"Spine Neck Statistics ({Enum.GetName(typeof(SemanticType), type)})";

        public static void RegisterVariants(FeatureRegistry featureRegistry)
        {
            featureRegistry.RegisterFeature(new SpineNeckStatisticsFeatureDescriptor(SemanticType.DendriteOrAxon));
            featureRegistry.RegisterFeature(new SpineNeckStatisticsFeatureDescriptor(SemanticType.Dendrite));
            featureRegistry.RegisterFeature(new SpineNeckStatisticsFeatureDescriptor(SemanticType.Axon));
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

        /// <summary>
        /// For each matching spine, one neck length plus the largest and smallest radius along its
        /// neck are collected, then summarised into the record.
        /// </summary>
        public override SpineNeckStatisticsFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var trace = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.Total);

            if (trace == null)
                return null;

            // Despite the SpineHead names, these three aggregators collect neck values: length,
            // per-neck maximum radius and per-neck minimum radius.
            var aggregatorSpineHeadLength = new DoubleAggregator();
            var aggregatorSpineHeadWidthMax = new DoubleAggregator();
            var aggregatorSpineHeadWidthMin = new DoubleAggregator();

            var pixelSize = context.GetPixelSize(trace.TraceObject);
            var augmentedTrace = AugmentedTrace.AugmentTrace(trace.Trace);
            foreach (var connection in trace.Trace.ComponentConnections)
            {
                if (token.IsCancellationRequested)
                    return null;

                if (!MatchesComponent(connection.StartComponent))
                    continue;

                if (connection.EndComponent.Type != SemanticType.SpineHead)
                    continue;

                // The edge is the connection itself, from the parent component to the spine head.
                GetNeckStatistics(augmentedTrace, connection, pixelSize, out var widthAggregator, out var neckLength);
                // Width values are added only when this neck produced a width; a neck with no
                // width still contributes its length below.
                if (widthAggregator.Finish())
                {
                    aggregatorSpineHeadWidthMax.Aggregate(widthAggregator.Max);
                    aggregatorSpineHeadWidthMin.Aggregate(widthAggregator.Min);
                }

                // Added for every matching spine, including necks clamped to length 0.
                aggregatorSpineHeadLength.Aggregate(neckLength);
            }

            // No neck length at all means every member is NaN.
            if (aggregatorSpineHeadLength.Finish())
            {
                // Both width aggregators are fed together, so they either both have values or both
                // lack them.
                if (aggregatorSpineHeadWidthMax.Finish() && aggregatorSpineHeadWidthMin.Finish())
                {
                    // Aggregated radii are doubled into widths, so a radius of 0.15 becomes a
                    // width of 0.3.
                    return new SpineNeckStatisticsFeature
                    {
                        LengthAvg = Length.Micrometers(aggregatorSpineHeadLength.Avg).Value,
                        LengthMax = Length.Micrometers(aggregatorSpineHeadLength.Max).Value,
                        LengthMin = Length.Micrometers(aggregatorSpineHeadLength.Min).Value,
                        LengthSD = Length.Micrometers(aggregatorSpineHeadLength.SD).Value,
                        MaxWidthAvg = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMax.Avg).Value,
                        MaxWidthMax = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMax.Max).Value,
                        MaxWidthMin = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMax.Min).Value,
                        MaxWidthSD = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMax.SD).Value,
                        MinWidthAvg = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMin.Avg).Value,
                        MinWidthMax = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMin.Max).Value,
                        MinWidthMin = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMin.Min).Value,
                        MinWidthSD = Length.Micrometers(2.0d * aggregatorSpineHeadWidthMin.SD).Value
                    };
                }
                else
                {
                    // Lengths exist but no neck produced a width, so only the eight width members
                    // are NaN.
                    return new SpineNeckStatisticsFeature
                    {
                        LengthAvg = Length.Micrometers(aggregatorSpineHeadLength.Avg).Value,
                        LengthMax = Length.Micrometers(aggregatorSpineHeadLength.Max).Value,
                        LengthMin = Length.Micrometers(aggregatorSpineHeadLength.Min).Value,
                        LengthSD = Length.Micrometers(aggregatorSpineHeadLength.SD).Value,
                        MaxWidthAvg = double.NaN,
                        MaxWidthMax = double.NaN,
                        MaxWidthMin = double.NaN,
                        MaxWidthSD = double.NaN,
                        MinWidthAvg = double.NaN,
                        MinWidthMax = double.NaN,
                        MinWidthMin = double.NaN,
                        MinWidthSD = double.NaN,
                    };
                }
            }

            return new SpineNeckStatisticsFeature
            {
                LengthAvg = double.NaN,
                LengthMax = double.NaN,
                LengthMin = double.NaN,
                LengthSD = double.NaN,
                MaxWidthAvg = double.NaN,
                MaxWidthMax = double.NaN,
                MaxWidthMin = double.NaN,
                MaxWidthSD = double.NaN,
                MinWidthAvg = double.NaN,
                MinWidthMax = double.NaN,
                MinWidthMin = double.NaN,
                MinWidthSD = double.NaN
            };
        }

        /// <summary>
        /// Duplicates the filter in SpineLengthFeatureDescriptor: spine parts never match, All
        /// matches any other component, and otherwise the type must match exactly.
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

        /// <summary>
        /// Returns the neck length and radii weighted by length, chosen by how many supporting
        /// points the edge has. Radii are scaled by pixelSize.X only, and positions use
        /// NeuronStructureFeatureDescriptor.Distance.
        /// </summary>
        internal static void GetNeckStatistics(AugmentedTrace augmentedTrace, TraceEdge edge, PixelSize pixelSize, out WeightedDoubleAggregator widthAggregator, out double length)
        {
            // compute spine neck statistics from edge
            widthAggregator = new WeightedDoubleAggregator();
            // Length stays 0 when the edge has exactly one supporting point.
            length = 0.0d;
            // With no supporting points, the neck is the straight gap between the two node
            // spheres.
            if (edge.SupportingPoints.Length == 0)
            {
                var distance = NeuronStructureFeatureDescriptor.Distance(pixelSize, edge.StartNode.Position, edge.EndNode.Position);

                var startRadius = edge.StartNode.Position.Radius * pixelSize.X;
                var endRadius = edge.EndNode.Position.Radius * pixelSize.X;

                // The node radii are subtracted at both ends. With distance 4, start radius 1 and
                // end radius 0.5, the length is 2.5.
                length = distance - startRadius - endRadius;
                // Only a positive gap adds a width. With the numbers above the value is
                // 0.5*(1*4.5+0.5*3.5)/4 = 0.78125, weighted by the length 2.5.
                if (length > 0d)
                {
                    // see https://de.wikipedia.org/wiki/Kegelstumpf
                    widthAggregator.Aggregate(0.5d * (startRadius * (startRadius + distance - endRadius) + endRadius * (endRadius + distance - startRadius)) / distance, length);
                }
                else
                {
                    // Overlapping or touching node spheres give a zero-length neck with no width
                    // entry.
                    length = 0;
                }
            }
            else if (edge.SupportingPoints.Length == 1)
            {
                // A single supporting point gives its radius with weight 1 and no length.
                widthAggregator.Aggregate(edge.SupportingPoints[0].Radius * pixelSize.X, 1);
            }
            else
            {
                // With two or more points, the length is the polyline sum and the radii are
                // collected point by point.
                var lastPoint = edge.SupportingPoints[0];
                var lastRadius = lastPoint.Radius * pixelSize.X;

                // Each point's own radius is added with weight 0.
                widthAggregator.Aggregate(lastRadius, 0);

                foreach (var point in edge.SupportingPoints.Skip(1))
                {
                    var distance = NeuronStructureFeatureDescriptor.Distance(pixelSize, point, lastPoint);
                    length += distance;

                    var radius = point.Radius * pixelSize.X;
                    widthAggregator.Aggregate(radius, 0);

                    // The mean radius of each segment is weighted by its length. Radii 1 and 3
                    // over a segment of distance 2 add 2 with weight 2.
                    widthAggregator.Aggregate(0.5 * (radius + lastRadius), distance);

                    // Carry the current point and its scaled radius forward as the start of the
                    // next segment.
                    lastPoint = point;
                    lastRadius = radius;
                }
            }
        }
    }
}

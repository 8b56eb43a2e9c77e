/*
 * Computes per-trace spine statistics. For each trace component selected by MatchesComponent, it
 * counts outgoing connections that end on a node of a Spine component, then aggregates these
 * per-component counts into min, max, mean, sum and SD. It also sums the section lengths of the
 * selected components' edges, and divides the spine total by that length to get a density.
 * RegisterVariants adds one descriptor per semantic type (Neurite, Dendrite, Soma), and each
 * variant's Type decides which components are counted.
 */
using calnera.generic;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.trace;


namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record SpineCountFeature : IFeature
{
    [UnitlessFeatureMemberAttribute("# Spines (Min)", 0, ValueDataType.Int64)]
    public int SpinesMin { get; init; }

    [UnitlessFeatureMemberAttribute("# Spines (Max)", 1, ValueDataType.Int64)]
    public int SpinesMax { get; init; }

    [UnitlessFeatureMemberAttribute("# Spines (Mean)", 2, ValueDataType.Double)]
    public double SpinesAvg { get; init; }

    [UnitlessFeatureMemberAttribute("# Spines (Sum)", 3, ValueDataType.Int64)]
    public int SpinesTotal { get; init; }

    [UnitlessFeatureMemberAttribute("# Spines / µm", 4, ValueDataType.Double)]
    public double SpinesPerUM { get; init; }

    [UnitlessFeatureMemberAttribute("# Spines (SD)", 5, ValueDataType.Double)]
    public double SpinesSD { get; init; }
}

public class SpineCountFeatureDescriptor : FeatureDescriptor<SpineCountFeature>
{
    public const string ID = "calnera.analysis.features.neuron.spine-count";

    public SpineCountFeatureDescriptor() : base(ID, "Spine Count (Total)")
    {
    }

    /// <summary>
    /// Variants get an id and name derived from the type, so the three registered descriptors do
    /// not collide with each other or with the parameterless one.
    /// </summary>
    public SpineCountFeatureDescriptor(SemanticType type) : base(GetFeatureId(ID, type), GetFeatureName(type))
    {
        Type = type;
        Categories = ["Advanced"];
    }

    /// <summary>
    /// For example, Dendrite yields "calnera.analysis.features.neuron.spine-count[Dendrite]".
    /// </summary>
    private static string GetFeatureId(string baseId, SemanticType type) =>
        $"{baseId}[{Enum.GetName(typeof(SemanticType), type)}]";

    /// <summary>
    /// For example, Soma yields "Spine Count (Soma)".
    /// </summary>
    private static string GetFeatureName(SemanticType type) =>
        type == SemanticType.Neurite ? "Spine Count (Neurite)" : $"Spine Count ({Enum.GetName(typeof(SemanticType), type)!})";

    public static void RegisterVariants(FeatureRegistry featureRegistry)
    {
        featureRegistry.RegisterFeature(new SpineCountFeatureDescriptor(SemanticType.Neurite));
        featureRegistry.RegisterFeature(new SpineCountFeatureDescriptor(SemanticType.Dendrite));
        featureRegistry.RegisterFeature(new SpineCountFeatureDescriptor(SemanticType.Soma));
    }

    public SemanticType Type { get; }

    public override string Group => "Traces";

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.TraceLayout;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
        return objectTypeID == CalneraObjectId.Trace;
    }

    public override SpineCountFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        // A trace without a segmentation layout produces no feature at all, rather than a
        // zero-filled one.
        var traceLayout = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.Segmentation);
        if (traceLayout is null)
            return null;

        var sumAggregator = new IntAggregator();
        var vxlSumAggregator = new DoubleAggregator();

        var pixelSize = context.GetPixelSize(traceLayout.TraceObject);

        // The augmented trace supplies both the outgoing connections and the component type of
        // each connection's end node, which the counting loop below needs.
        var augmentedTrace = AugmentedTrace.AugmentTrace(traceLayout.Trace);
        
        foreach (var component in traceLayout.Trace.Components)
        {
            // On cancellation the partial aggregates are discarded and null is returned.
            if (token.IsCancellationRequested)
                return null;

            if (!MatchesComponent(component))
                continue;

            // Counts are per component. For example, components with 2, 5 and 8 spine connections
            // give Min 2, Max 8, Sum 15 and Mean 5, and with a total section length of 30 the
            // density is 15 / 30 = 0.5.
            var spines = 0;
            foreach (var node in component.Nodes)
            {
                foreach(var connection in augmentedTrace.GetOutgoingConnections(node))
                {
                    if (augmentedTrace.GetComponentType(connection.EndNode) == SemanticType.Spine)
                        spines++;
                }
            }

            sumAggregator.Aggregate(spines);

            foreach(var edge in component.Edges)
            {
                // Only the section length is used here, and it is measured with the trace object's
                // pixel size.
                NeuronStructureFeatureDescriptor.GetSectionInfo(augmentedTrace, pixelSize, edge, out var startNode, out var length, out _, out _, out _, false);

                vxlSumAggregator.Aggregate(length);
            }
        }

        // The density needs both aggregators to finish. When only the length aggregator's Finish
        // returns false, the count statistics are kept and SpinesPerUM becomes NaN instead of a
        // division result.
        if (sumAggregator.Finish())
        {
            if (vxlSumAggregator.Finish())
            {
                return new SpineCountFeature
                {
                    SpinesAvg = sumAggregator.Avg,
                    SpinesMax = (int)sumAggregator.Max,
                    SpinesMin = (int)sumAggregator.Min,
                    SpinesPerUM = (sumAggregator.Sum) / vxlSumAggregator.Sum,
                    SpinesSD = sumAggregator.SD,
                    SpinesTotal = (int)sumAggregator.Sum,
                };
            }
           
            return new SpineCountFeature
            {
                SpinesAvg = sumAggregator.Avg,
                SpinesMax = (int)sumAggregator.Max,
                SpinesMin = (int)sumAggregator.Min,
                SpinesPerUM = double.NaN, 
                SpinesSD = sumAggregator.SD,
                SpinesTotal = (int)sumAggregator.Sum,
            };
        }

        // When the count aggregator's Finish returns false, every member is left at zero, so the
        // object still gets a value rather than null.
        return new SpineCountFeature();
    }

    private bool MatchesComponent(TraceComponent component)
    {
        // Spine and spine-head components are never treated as parents of spines. This holds even
        // when Type is Invalid.
        if (component.Type == SemanticType.Spine || component.Type == SemanticType.SpineHead)
            return false;

        // An Invalid type acts as a wildcard and accepts every remaining component type.
        if (this.Type == SemanticType.Invalid)
            return true;

        return component.Type == this.Type;
    }
}

/*
 * Computes per-neuron statistics of spine head length and width from the neuron trace alone.
 * CreateInstance walks the trace's component connections, and for each one running from a matching
 * component to a Head component it calls GetHeadStatistics on the head's end node.
 * GetHeadStatistics does a breadth-first walk over outgoing edges, summing a length and taking the
 * largest weighted width. Widths are aggregated as returned and doubled when the record is filled,
 * and GetHeadStatistics is also the fallback of the geometric head statistics feature.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider;

using calnera.objectstore.features;
using trace;
using units;

[GenerateIndexAccessor]
public partial record SpineHeadStatisticsFeature : IFeature
{
    [LengthFeatureMember("Head Length (Min)", 0)]
    public double LengthMin { get; init; }

    [LengthFeatureMember("Head Length (Max)", 1)]
    public double LengthMax { get; init; }

    [LengthFeatureMember("Head Length (Mean)", 2)]
    public double LengthAvg { get; init; }

    [LengthFeatureMember("Head Length (SD)", 3)]
    public double LengthSD { get; init; }

    /// <summary>
    /// The width fields hold twice the width values GetHeadStatistics returns; all eight fields are
    /// NaN when the aggregators fail to finish.
    /// </summary>
    [LengthFeatureMember("Head Width (Min)", 4)]
    public double WidthMin { get; init; }

    [LengthFeatureMember("Head Width (Max)", 5)]
    public double WidthMax { get; init; }

    [LengthFeatureMember("Head Width (Mean)", 6)]
    public double WidthAvg { get; init; }

    [LengthFeatureMember("Head Width (SD)", 7)]
    public double WidthSD { get; init; }
}

/// <summary>
/// Variants follow the same scheme as the geometric descriptor: the parameterless total variant
/// plus one per start-component type registered by RegisterVariants.
/// </summary>
public class SpineHeadStatisticsFeatureDescriptor : FeatureDescriptor<SpineHeadStatisticsFeature>
{
    public const string ID = "calnera.analysis.features.neuron.spine-head-statistics";

    public SpineHeadStatisticsFeatureDescriptor() : base(ID, "Spine Head Statistics (Total)")
    {
        Categories = ["Experimental"];
    }

    public SpineHeadStatisticsFeatureDescriptor(SemanticType type) : base(GetFeatureId(ID, type), GetFeatureName(type))
    {
        Type = type;
        Categories = ["Advanced", "Experimental"];
    }

    public override string Group => "Traces";

    public SemanticType Type { get; }

    private static string GetFeatureId(string baseId, SemanticType type)
    {
        return $"{baseId}[{Enum.GetName(typeof(SemanticType), type)}]";
    }

    private static string GetFeatureName(SemanticType type)
    {
        if (type == SemanticType.Neurite)
            return "Spine Head Statistics (Neurite)";

        return $"Spine Head Statistics ({Enum.GetName(typeof(SemanticType), type)})";
    }

    public static void RegisterVariants(FeatureRegistry featureRegistry)
    {
        featureRegistry.RegisterFeature(new SpineHeadStatisticsFeatureDescriptor(SemanticType.Neurite));
        featureRegistry.RegisterFeature(new SpineHeadStatisticsFeatureDescriptor(SemanticType.DcsDeckBase));
        featureRegistry.RegisterFeature(new SpineHeadStatisticsFeatureDescriptor(SemanticType.DcsDeckTop));
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Segmentation;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
        return objectTypeID == 50;
    }

    public override SpineHeadStatisticsFeature? CreateInstance(calnera.objectstore.features.IFeatureContext context, long objectId, CancellationToken token)
    {
        // No neuron trace gives null, while a trace with no heads still yields an all-NaN record.
        TraceLayout? trace = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.Neuron);
        if (trace == null)
        {
            return null;
        }

        utils.DoubleAggregator lengthAggregator = new();
        // Collects the raw width from GetHeadStatistics; the factor 2 is applied only when the
        // record is built.
        utils.DoubleAggregator widthAggregator = new();

        var pixelSize = context.GetPixelSize(trace.TraceObject);

        AugmentedTrace augmentedTrace = AugmentedTrace.AugmentTrace(trace.Trace);

        foreach (var traceComponentConnection in trace.Trace.ComponentConnections)
        {
            if (token.IsCancellationRequested)
            {
                return null;
            }

            if (MatchesComponent(traceComponentConnection.StartComponent) && traceComponentConnection.EndComponent.Type == SemanticType.Head)
            {
                // GetHeadStatistics may stop early on cancellation with partial outputs, hence the
                // token check before these values are aggregated.
                GetHeadStatistics(augmentedTrace, traceComponentConnection.EndNode, pixelSize, out var width, out var length, token);
                if (token.IsCancellationRequested)
                {
                    return null;
                }
                widthAggregator.Aggregate(width);
                lengthAggregator.Aggregate(length);
            }
        }

        // Scaling Avg, Max, Min and SD by 2 equals computing them over doubled widths: widths 0.3
        // and 0.5 have Avg 0.4, reported as 0.8.
        if (lengthAggregator.Finish() && widthAggregator.Finish())
        {
            return new SpineHeadStatisticsFeature()
            {
                LengthAvg = Length.Micrometers(lengthAggregator.Avg).Value,
                LengthMax = Length.Micrometers(lengthAggregator.Max).Value,
                LengthMin = Length.Micrometers(lengthAggregator.Min).Value,
                LengthSD = Length.Micrometers(lengthAggregator.SD).Value,

                WidthAvg = Length.Micrometers(2 * widthAggregator.Avg).Value,
                WidthMax = Length.Micrometers(2 * widthAggregator.Max).Value,
                WidthMin = Length.Micrometers(2 * widthAggregator.Min).Value,
                WidthSD = Length.Micrometers(2 * widthAggregator.SD).Value,
            };
        }
        else
        {
            return new SpineHeadStatisticsFeature()
            {
                LengthAvg = Double.NaN,
                LengthMax = Double.NaN,
                LengthMin = Double.NaN,
                LengthSD = Double.NaN,

                WidthAvg = Double.NaN,
                WidthMax = Double.NaN,
                WidthMin = Double.NaN,
                WidthSD = Double.NaN,
            };
        }
    }

    /// <summary>
    /// Breadth-first walk from spineRoot along outgoing edges only. length starts at the root's
    /// radius and adds each edge that leads to an unvisited node plus each leaf's radius, with
    /// radii scaled by pixelSize.X alone. With pixel size 0.1, a root radius of 2 (0.2), one edge
    /// of 1.5 and a leaf radius of 3 (0.3) give 2.0. On cancellation, both outputs are left partial
    /// (width 0).
    /// </summary>
    internal static void GetHeadStatistics(AugmentedTrace augmentedTrace, TraceNode spineRoot, PixelSize pixelSize, out double width, out double length, CancellationToken token)
    {
        Queue<TraceNode> nodeQueue = new Queue<TraceNode>();
        HashSet<TraceNode> visitedNodes = new HashSet<TraceNode>();

        nodeQueue.Enqueue(spineRoot);
        length = spineRoot.Position.Radius * pixelSize.X;
        width = 0;

        var widthAggregator = new utils.WeightedDoubleAggregator();

        while (nodeQueue.Count > 0)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            var node = nodeQueue.Dequeue();
            visitedNodes.Add(node);

            if (augmentedTrace.GetOutgoingEdgeCount(node) > 0)
            {
                foreach (var edge in augmentedTrace.GetOutgoingEdges(node))
                {
                    NeuronStructureFeatureDescriptor.GetSectionInfo(augmentedTrace, pixelSize,
                        edge, out var nextNode, out var edgeLength, widthAggregator,
                        includeEndPoints: true);

                    // GetSectionInfo has already fed this edge's widths to the aggregator; an edge
                    // to a node already processed adds neither length nor a queue entry.
                    if (visitedNodes.Contains(nextNode) == false)
                    {
                        nodeQueue.Enqueue(nextNode);

                        length += edgeLength;
                    }
                }
            }
            else
            {
                // A node with no outgoing edges adds its radius to the length, as the root did at
                // the start.
                var endPointWidth = node.Position.Radius * pixelSize.X;
                length += endPointWidth;
            }
        }

        // width is the largest value the weighted aggregator collected; if it cannot finish, the
        // root's radius is used instead.
        if (widthAggregator.Finish())
        {
            width = widthAggregator.Max;
        }
        else
        {
            width = spineRoot.Position.Radius * pixelSize.X;
        }
    }

    /// <summary>
    /// Same rule as the geometric descriptor: RootPoint and Head start components never match,
    /// Unknown accepts any other type, and otherwise the types must be equal.
    /// </summary>
    bool MatchesComponent(TraceComponent component)
    {
        if (component.Type == SemanticType.RootPoint || component.Type == SemanticType.Head)
        {
            return false;
        }

        if (Type == SemanticType.Unknown)
        {
            return true;
        }

        return component.Type == Type;
    }
}

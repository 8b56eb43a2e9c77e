/*
 * Computes branching statistics for the neuron traces of one object: section lengths, path lengths
 * from roots to leaves, straight-line to path ratios, leaf and branch-point counts, branch level
 * and depth, and section diameters, each summarised per component and over all components.
 * CreateInstance loads the trace, builds an AugmentedTrace, and walks every selected component
 * breadth-first from its roots. GetSectionInfo turns each outgoing edge into one section that runs
 * to the next node without exactly one outgoing edge. Every section also feeds a radius aggregator
 * that is shared across components, and the results are converted into the NeuronStructureFeature
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.trace;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Per-node walk state: the root the node was reached from, the summed section length back to
    /// that root, and the length accumulated since the last change of BranchLevel.
    /// </summary>
    internal class NeuronStructureInfo
    {
        public TracePoint RootPosition;
        public double PathLength;
        public double BranchLength;
    }

    public class NeuronStructureFeatureDescriptor : FeatureDescriptor<NeuronStructureFeature>
    {
        public const string ID = "calnera.analysis.features.neuron.structure";

        /// <summary>
        /// Keeps the base ID without a type suffix; Type stays at its default value, which decides
        /// what MatchesComponent accepts.
        /// </summary>
        public NeuronStructureFeatureDescriptor()
            : base(ID, "Neuron Structure (Total)")
        {
        }

        /// <summary>
        /// The ID gets the type name in brackets and the display name gets it in parentheses, so
        /// each variant registers under its own key.
        /// </summary>
        public NeuronStructureFeatureDescriptor(SemanticType type)
            : base(GetFeatureId(ID, type), GetFeatureName(type))
        {
            Type = type;
            // Only the Neurite variant goes uncategorised; every other type is filed under
            // "Advanced".
            Categories = type == SemanticType.Neurite ? Array.Empty<string>() : new string[] { "Advanced" };
        }

        public SemanticType Type { get; }

        public override string Group => "Traces";

        //Register additional cell variants for the same type
        public static void RegisterVariants(FeatureRegistry featureRegistry)
        {
            // Four variants are added on top of whatever registers the parameterless descriptor;
            // spine types are left out because MatchesComponent rejects them anyway.
            featureRegistry.RegisterFeature(new NeuronStructureFeatureDescriptor(SemanticType.Neurite));
            featureRegistry.RegisterFeature(new NeuronStructureFeatureDescriptor(SemanticType.Dendrite));
            featureRegistry.RegisterFeature(new NeuronStructureFeatureDescriptor(SemanticType.Axon));
            featureRegistry.RegisterFeature(new NeuronStructureFeatureDescriptor(SemanticType.Soma));
        }

        /// <summary>
        /// Returns null if the trace is missing or cancellation is seen, and an empty feature when
        /// no component matches or a required aggregator's Finish returns false, so callers can
        /// tell "not computed" from "no valid data".
        /// </summary>
        public override NeuronStructureFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var traceObject = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.Neuron);
            if (traceObject == null)
            {
                return null;
            }
            IImage5D documentScope = context.GetDocumentScope(traceObject.TraceObject);
            // Without a document scope, lengths use PixelSize.Default instead of calibrated sizes.
            PixelSize pixelSize = documentScope == null ? PixelSize.Default : documentScope.PixelSize;
            // Counts the components that were actually walked; it is the Count field and gates the
            // result below.
            int count = 0;
            var leafCountAggregator = new IntAggregator();
            var branchPointCountAggregator = new IntAggregator();
            var lengthAggregator = new DoubleAggregator();
            var branchLevelAggregator = new IntAggregator();
            var branchDepthAggregator = new IntAggregator();
            var tortuosityAggregator = new DoubleAggregator();
            var pathAggregator = new DoubleAggregator();
            var totalLengthAggregator = new DoubleAggregator();
            var sectionCountAggregator = new IntAggregator();
            // Weighted radius statistics across all sections of all components; it is filled
            // inside GetSectionInfo, not in this loop.
            var radiusAggregator = new WeightedDoubleAggregator();
            var sectionLengthAggregator = new DoubleAggregator();
            var termSectionLengthAggregator = new DoubleAggregator();

            // The same augmented graph is used for every component; the edge and root queries
            // below go through it rather than through the raw trace.
            var augmentedTrace = AugmentedTrace.AugmentTrace(traceObject.Trace);
            foreach (var component in traceObject.Trace.Components)
            {
                if (token.IsCancellationRequested)
                {
                    // Partial results are thrown away as soon as cancellation is seen.
                    return null;
                }
                if (!MatchesComponent(component))
                {
                    continue;
                }

                var queue = new Queue<TraceNode>();
                var nodeInfoDict = new Dictionary<TraceNode, NeuronStructureInfo>();
                // A root is any node without incoming edges, so a component with several roots is
                // walked from all of them in one queue, and each node keeps the root that first
                // reached it.
                foreach (var node in component.Nodes.Where(node => !augmentedTrace.HasIncomingEdges(node)))
                {
                    queue.Enqueue(node);
                    nodeInfoDict[node] = new NeuronStructureInfo
                    {
                        RootPosition = node.Position
                    };
                }

                // Counters reset per component, so the aggregators below get one value per
                // component (for example per-component total length and maximum branch level).
                int leafCount = 0;
                int branchCount = 0;
                int maxBranchLevel = 0;
                int maxBranchDepth = 0;
                double totalLength = 0.0;
                while (queue.Count > 0)
                {
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                    var node = queue.Dequeue();
                    var nodeInfo = nodeInfoDict[node];
                    // A node with outgoing edges is treated as internal; a node with none is a
                    // leaf, including a root that has no edges at all (a leaf with path length 0).
                    int outEdgeCount = augmentedTrace.GetOutgoingEdgeCount(node);
                    if (node.Type == NodeType.Branching)
                    {
                        ++branchCount;
                    }
                    if (outEdgeCount > 0)
                    {
                        foreach (var edge in augmentedTrace.GetOutgoingEdges(node))
                        {
                            TraceNode nextNode;
                            double length;
                            // Collapses the edge together with any following single-successor
                            // nodes into one section, so nextNode is a branch point or leaf. The
                            // radius is aggregated even when nextNode was already visited.
                            GetSectionInfo(augmentedTrace, pixelSize, edge, out nextNode, out length, radiusAggregator);
                            //Is child node a new node?
                            var isNewNode = !nodeInfoDict.ContainsKey(nextNode);
                            // The first parent to reach a node fixes its path length and root;
                            // later paths to the same node are not counted again in lengths or
                            // sections.
                            if (isNewNode)
                            {
                                queue.Enqueue(nextNode);
                                // Branch length carries on while the BranchLevel stays the same,
                                // otherwise it restarts at this section; for example 5 + 3 = 8 on
                                // the same level, but 3 on a new level.
                                nodeInfoDict[nextNode] = new NeuronStructureInfo
                                {
                                    RootPosition = nodeInfo.RootPosition,
                                    PathLength = nodeInfo.PathLength + length,
                                    BranchLength = edge.StartNode.BranchLevel == nextNode.BranchLevel ? nodeInfo.BranchLength + length : length
                                };
                                //new terminating section found
                                if (!augmentedTrace.HasOutgoingEdges(nextNode))
                                {
                                    // A section whose end node has no outgoing edges is terminal
                                    // and is counted here as well as in the general section
                                    // statistics.
                                    termSectionLengthAggregator.Aggregate(length);
                                }
                                totalLength = totalLength + length;
                                sectionLengthAggregator.Aggregate(length);
                            }
                        }
                    }
                    else
                    {
                        // Straight-line distance in physical units from the leaf back to its root.
                        var distance = Distance(pixelSize, node.Position, nodeInfo.RootPosition);
                        // Skips the division for a leaf with zero path length; for example, a
                        // distance of 6 over a path of 8 gives 0.75.
                        if (nodeInfo.PathLength > 0.0)
                        {
                            tortuosityAggregator.Aggregate(distance / nodeInfo.PathLength);
                        }
                        pathAggregator.Aggregate(nodeInfo.PathLength);
                        // Records the branch length that ends at this leaf, one value per leaf.
                        lengthAggregator.Aggregate(nodeInfo.BranchLength);
                        ++leafCount;
                        // Maxima are kept per component and aggregated after the walk.
                        maxBranchDepth = Math.Max(maxBranchDepth, node.BranchDepth);
                        maxBranchLevel = Math.Max(maxBranchLevel, node.BranchLevel);
                    }
                }

                // Every edge whose end node is not Soma counts here, including edges that
                // GetSectionInfo merged into longer sections.
                sectionCountAggregator.Aggregate(component.Edges.Count(edge => edge.EndNode.Type != NodeType.Soma));
                leafCountAggregator.Aggregate(leafCount);
                branchPointCountAggregator.Aggregate(branchCount);
                branchLevelAggregator.Aggregate(maxBranchLevel);
                branchDepthAggregator.Aggregate(maxBranchDepth);
                totalLengthAggregator.Aggregate(totalLength);
                ++count;
            }

            //Only return a feature instance if OK
            if (count > 0 &&
                pathAggregator.Finish() &&
                leafCountAggregator.Finish() &&
                totalLengthAggregator.Finish() &&
                branchPointCountAggregator.Finish() &&
                lengthAggregator.Finish() &&
                branchLevelAggregator.Finish() &&
                branchDepthAggregator.Finish() &&
                sectionCountAggregator.Finish())
            {
                tortuosityAggregator.Finish();
                sectionLengthAggregator.Finish();
                radiusAggregator.Finish();
                termSectionLengthAggregator.Finish();
                // Length statistics describe each component's total length, while LengthTotal sums
                // every section across components. Diameters are twice the radius statistics.
                return new NeuronStructureFeature
                {
                    Count = count,
                    LengthAvg = units.Length.Micrometers(totalLengthAggregator.Avg).Value,
                    LengthMax = units.Length.Micrometers(totalLengthAggregator.Max).Value,
                    LengthMin = units.Length.Micrometers(totalLengthAggregator.Min).Value,
                    LengthSD = units.Length.Micrometers(totalLengthAggregator.SD).Value,
                    LengthTotal = units.Length.Micrometers(sectionLengthAggregator.Sum).Value,
                    PathLengthAvg = units.Length.Micrometers(pathAggregator.Avg).Value,
                    PathLengthMax = units.Length.Micrometers(pathAggregator.Max).Value,
                    PathLengthMin = units.Length.Micrometers(pathAggregator.Min).Value,
                    PathLengthSD = units.Length.Micrometers(pathAggregator.SD).Value,
                    TortuosityAvg = tortuosityAggregator.Avg,
                    TortuosityMax = tortuosityAggregator.Max,
                    TortuosityMin = tortuosityAggregator.Min,
                    TortuositySD = tortuosityAggregator.SD,
                    LeavesAvg = leafCountAggregator.Avg,
                    LeavesMax = leafCountAggregator.Max,
                    LeavesMin = leafCountAggregator.Min,
                    LeavesSD = leafCountAggregator.SD,
                    LeavesTotal = (int)leafCountAggregator.Sum,
                    BranchPointsAvg = branchPointCountAggregator.Avg,
                    BranchPointsMax = branchPointCountAggregator.Max,
                    BranchPointsMin = branchPointCountAggregator.Min,
                    BranchPointsSD = branchPointCountAggregator.SD,
                    BranchPointsTotal = (int)branchPointCountAggregator.Sum,
                    BranchLengthAvg = units.Length.Micrometers(lengthAggregator.Avg).Value,
                    BranchLengthMax = units.Length.Micrometers(lengthAggregator.Max).Value,
                    BranchLengthMin = units.Length.Micrometers(lengthAggregator.Min).Value,
                    BranchLengthSD = units.Length.Micrometers(lengthAggregator.SD).Value,
                    BranchLevelAvg = branchLevelAggregator.Avg,
                    BranchLevelMax = branchLevelAggregator.Max,
                    BranchLevelMin = branchLevelAggregator.Min,
                    BranchLevelSD = branchLevelAggregator.SD,
                    BranchDepthAvg = branchDepthAggregator.Avg,
                    BranchDepthMax = branchDepthAggregator.Max,
                    BranchDepthMin = branchDepthAggregator.Min,
                    BranchDepthSD = branchDepthAggregator.SD,
                    SectionCountAvg = sectionCountAggregator.Avg,
                    SectionCountMax = sectionCountAggregator.Max,
                    SectionCountMin = sectionCountAggregator.Min,
                    SectionCountSD = sectionCountAggregator.SD,
                    SectionCountTotal = (int)sectionCountAggregator.Sum,
                    SectionLengthAvg = units.Length.Micrometers(sectionLengthAggregator.Avg).Value,
                    SectionLengthMax = units.Length.Micrometers(sectionLengthAggregator.Max).Value,
                    SectionLengthMin = units.Length.Micrometers(sectionLengthAggregator.Min).Value,
                    SectionLengthSD = units.Length.Micrometers(sectionLengthAggregator.SD).Value,
                    SectionDiameterAvg = units.Length.Micrometers(2.0 * radiusAggregator.Avg).Value,
                    SectionDiameterMax = units.Length.Micrometers(2.0 * radiusAggregator.Max).Value,
                    SectionDiameterMin = units.Length.Micrometers(2.0 * radiusAggregator.Min).Value,
                    SectionDiameterSD = units.Length.Micrometers(2.0 * radiusAggregator.SD).Value,
                    TerminalSectionLengthAvg = units.Length.Micrometers(termSectionLengthAggregator.Avg).Value,
                    TerminalSectionLengthMax = units.Length.Micrometers(termSectionLengthAggregator.Max).Value,
                    TerminalSectionLengthMin = units.Length.Micrometers(termSectionLengthAggregator.Min).Value,
                    TerminalSectionLengthSD = units.Length.Micrometers(termSectionLengthAggregator.SD).Value,
                };
            }
            //Unable to compute a valid/OK feature
            return new NeuronStructureFeature();
        }

        /// <summary>
        /// The trace is loaded through the label system, so only that part of the object is
        /// requested.
        /// </summary>
        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.LabelSystem;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            // Only this object type ID is accepted; every other ID is rejected.
            switch (objectTypeID)
            {
                case 50:
                    return true;
                default:
                    return false;
            }
        }

        private bool MatchesComponent(TraceComponent component)
        {
            // Spine components are never part of the structure, whatever Type is.
            if (component.Type == SemanticType.DendriticSpine || component.Type == SemanticType.Spine)
            {
                return false;
            }
            // Undefined acts as a wildcard that accepts every non-spine component.
            if (Type == SemanticType.Undefined)
            {
                return true;
            }
            return component.Type == Type;
        }

        /// <summary>
        /// Same walk as the aggregator overload, but the radius summary covers only this one
        /// section; all three radii are 0 if Finish returns false.
        /// </summary>
        internal static void GetSectionInfo(AugmentedTrace augmentedTrace, PixelSize pixelSize, TraceEdge edge, out TraceNode endNode, out double length, out double minRadius, out double maxRadius, out double avgRadius, bool skipSupportPoints = true)
        {
            var aggregator = new WeightedDoubleAggregator();
            GetSectionInfo(augmentedTrace, pixelSize, edge, out endNode, out length, aggregator, skipSupportPoints);
            if (aggregator.Finish())
            {
                minRadius = aggregator.Min;
                maxRadius = aggregator.Max;
                avgRadius = aggregator.Avg;
            }
            else
            {
                minRadius = maxRadius = avgRadius = 0.0;
            }
        }

        /// <summary>
        /// Follows the edge through every node with exactly one outgoing edge and gathers the
        /// points in order. It sums the distances between consecutive points into length and feeds
        /// radii into the caller's aggregator; endNode is the last node reached.
        /// </summary>
        internal static void GetSectionInfo(AugmentedTrace augmentedTrace, PixelSize pixelSize, TraceEdge edge, out TraceNode endNode, out double length, WeightedDoubleAggregator radiusAggregator, bool skipSupportPoints = true)
        {
            var allSupportPoints = new List<TracePoint>();
            // The walk measures from the section's start node, so its position and radius seed the
            // running values.
            var currentPosition = edge.StartNode.Position;
            // Radii are scaled by the X pixel size only.
            var currentRadius = currentPosition.Radius * pixelSize.X;
            do
            {
                // Supporting points come before the edge's end node so that the distances stay in
                // path order.
                allSupportPoints.AddRange(edge.SupportingPoints);
                allSupportPoints.Add(edge.EndNode.Position);
                endNode = edge.EndNode;
                var outEdges = augmentedTrace.GetOutgoingEdges(endNode)
                    .ToArray();
                //Found branch point or final leaf
                if (outEdges.Length != 1)
                {
                    // A node with zero or several outgoing edges ends the section.
                    break;
                }
                // With exactly one successor the walk goes on through it; when skipSupportPoints
                // is false, the do-while stops after the first edge instead.
                edge = outEdges[0];
            } // Recurse if next point is a support point
            while (skipSupportPoints);
            // Length is measured only after the walk, over the whole point list, so a merged chain
            // of edges gives one section length.
            length = 0.0;
            // Each point radius is added with weight 0, and each segment adds its mean radius
            // weighted by its length. For example, radii 1 and 3 two units apart add (1,0), (3,0)
            // and (2,2).
            radiusAggregator.Aggregate(currentRadius, 0.0);
            foreach (var position in allSupportPoints)
            {
                var distance = Distance(pixelSize, position, currentPosition);
                length = length + distance;
                var radius = position.Radius * pixelSize.X;
                radiusAggregator.Aggregate(radius, 0.0);
                radiusAggregator.Aggregate(0.5 * (radius + currentRadius), distance);
                currentPosition = position;
                currentRadius = radius;
            }
        }

        /// <summary>
        /// Euclidean distance after scaling each axis by its own pixel size; for example, offsets
        /// 3, 4 and 0 with unit pixels give 5.
        /// </summary>
        internal static double Distance(PixelSize pixelSize, TracePoint p1, TracePoint p2)
        {
            var dx = (p1.X - p2.X) * pixelSize.X;
            var dy = (p1.Y - p2.Y) * pixelSize.Y;
            var dz = (p1.Z - p2.Z) * pixelSize.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// For example, the Dendrite variant gets the base ID followed by "[Dendrite]".
        /// </summary>
        private static string GetFeatureId(string baseId, SemanticType type)
        {
            return baseId + "[" + Enum.GetName(typeof(SemanticType), type) + "]";
        }

        /// <summary>
        /// Neurite gets a fixed label; other types use the enum member name.
        /// </summary>
        private static string GetFeatureName(SemanticType type)
        {
            if (type == SemanticType.Neurite)
            {
                return "Neuron Structure (Neurite)";
            }
            return $"Neuron Structure ({Enum.GetName(typeof(SemanticType), type)})";
        }
    }
}

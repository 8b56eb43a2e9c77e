/*
 * Converts an ipl trace model into storage trace objects. ConvertToTraceObject sends each
 * parentless node to AddRootNode, which walks that node's subtree breadth-first. The walk maps
 * every node from source to target coordinates and hangs it under its already converted parent in
 * a shared TraceBuilder. The builder then yields layouts, and each layout is wrapped in a
 * TraceObject with a bounding box. If a soma component exists, it is linked to the segment id that
 * the soma provider returns for the model's soma index. CreateTrace builds a one-node soma trace
 * directly.
 */
using System;
using System.Collections.Generic;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.trace;
using ipl = calnera.ipl;
using calnera.analysis.core;
using System.Linq;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using Point3DF = calnera.analysis.core.Point3DF;

namespace calnera.analysis.tracing;

internal class TraceModelToTraceObjectConverter
{
    /// <summary>
    /// Builds a trace whose single root node, at (x, y, z) with radius r, forms an edgeless soma
    /// component. The layout and the trace object point at each other, so both links are set. No
    /// bounding-box geometry is attached here, unlike in ConvertToTraceObject.
    /// </summary>
    public static TraceObject CreateTrace(double x, double y, double z, double r)
    {
        var tracePoint = new TracePoint(x, y, z, r);
        var node = new TraceNode(2, tracePoint, NodeType.Root, 0, 0L);
        var traceComponent = new TraceComponent(1, new TraceNode[1] { node }, new TraceEdge[0], SemanticType.Soma);
        var layout = new TraceLayout();
        layout.Trace = new Trace(new TraceComponent[1] { traceComponent }, new TraceComponentConnection[0], TraceType.Neuron, 0L);

        var myTrace = new TraceObject();
        myTrace.Name = "Trace";
        myTrace.Color = 0;
        myTrace.Layout = layout;
        var myTraceObject = myTrace;
        layout.TraceObject = myTraceObject;

        return myTraceObject;
    }

    public static TraceObject[] ConvertToTraceObject(ipl.TraceModel trace, Point3DF sourceOffset,
                                                        Point3DF sourceToTargetScaling, Point3DF targetOffset,
                                                        double radiusCorrectionFactor, PixelSize targetPixelSize, ipl.ISomaProvider somaProvider)
    {
        // A model with fewer than two nodes yields an empty array rather than a single-point
        // trace.
        if (trace.NodeCount < 2) return new TraceObject[0];

        var builder = new TraceBuilder();
        // Keyed by source node so that AddRootNode can find the converted parent of each node it
        // visits.
        var nodeHierachyMap = new Dictionary<global::calnera.ipl.TraceModel.Node, TraceHierarchy>();

        // create hierarchies
        foreach (var node in trace.Nodes.Where(node => node.Parent == null))
        {
            AddRootNode(builder, nodeHierachyMap, node, sourceOffset, sourceToTargetScaling, radiusCorrectionFactor, targetOffset);
        }

        // This only logs a warning; ExtractTraces is still called even when there are no roots.
        if (builder.Roots.Count <= 0)
        {
            AnalysisCore.LoggerFactory.CreateLogger<TraceModelToTraceObjectConverter>().LogWarning(
                    "Trace model contains no root entry (which will result in a empty trace).");
        }
        
        // The pixel size is handed over as an X, Y, Z array. The bounds of each layout are
        // computed with the same pixel size.
        var result = builder.ExtractTraces(new double[] { targetPixelSize.X, targetPixelSize.Y, targetPixelSize.Z })
                            .Select(layout =>
                            {
                                var myTrace = new TraceObject();
                                myTrace.Name = "Trace";
                                myTrace.Color = 0;
                                myTrace.Layout = layout;
                                var myTraceObject = myTrace;
                                layout.TraceObject = myTraceObject;

                                myTraceObject.Geometries = new List<Geometry>() { new BoundingBoxGeometry(layout.GetBounds(targetPixelSize.X, targetPixelSize.Y, targetPixelSize.Z)) };
                                return myTraceObject;
                            })
                            .ToArray();

        if (somaProvider != null)
        {
            foreach (var traceObject in result)
            {
                // Only the first soma component of each trace gets the reference. Every trace in
                // the result uses the same model soma index.
                var comp = traceObject.Layout.Trace.Components.FirstOrDefault(comp => comp.Type == SemanticType.Soma);
                if (comp != null)
                {
                    comp.ReferenceObjectId = somaProvider.MapLabelToId(trace.SomaIndex);
                    // An id of 0 means no segment was mapped, so no child segment object is
                    // attached; ReferenceObjectId still keeps the 0.
                    if (comp.ReferenceObjectId != 0)
                    {
                        traceObject.Children = new List<StorageObject>(){ new SegmentObject() {
                            Id = comp.ReferenceObjectId
                        } };
                    }
                }
            }
        }

        return result;
    }

    private static void AddRootNode(TraceBuilder builder, Dictionary<global::calnera.ipl.TraceModel.Node, TraceHierarchy> nodeHierachyMap,
                                    global::calnera.ipl.TraceModel.Node rootNode, Point3DF sourceOffset, Point3DF sourceToTargetScaling,
                                    double radiusCorrectionFactor, Point3DF targetOffset)
    {
        // The queue is breadth-first from the root, so a node is dequeued only after its parent
        // has been converted and stored in nodeHierachyMap. The lookup of node.Parent further down
        // depends on this order.
        var visited = new Queue<global::calnera.ipl.TraceModel.Node>();
        visited.Enqueue(rootNode);
        while (visited.Count > 0)
        {
            var node = visited.Dequeue();

            // Each axis is shifted by the source offset, scaled, then shifted by the target
            // offset, and Z is moved back half a unit before scaling. Example: X=10, source offset
            // 2, scale 0.5, target offset 1 gives (10-2)*0.5+1 = 5. Z=10 with the same values
            // gives (10-2-0.5)*0.5+1 = 4.75. The radius uses only the X scale, times the
            // correction factor.
            var tracePoint = new TracePoint((node.Position.X - sourceOffset.X) * sourceToTargetScaling.X + targetOffset.X,
                                               (node.Position.Y - sourceOffset.Y) * sourceToTargetScaling.Y + targetOffset.Y,
                                               (node.Position.Z - sourceOffset.Z - 0.5) * sourceToTargetScaling.Z + targetOffset.Z,
                                               node.Radius * radiusCorrectionFactor * sourceToTargetScaling.X);

            var traceNode = new TraceHierarchy(tracePoint, ConvertType(node.Type));

            nodeHierachyMap[node] = traceNode;

            if (node.Parent == null)
            {
                builder.Roots.Add(traceNode);
            }
            else
            {
                nodeHierachyMap[node.Parent].AddChildren(traceNode);
            }

            foreach (var edge in node.Edges)
            {
                visited.Enqueue(edge.Child);
            }
        }
    }

    /// <summary>
    /// Terminal maps to Soma. Root, Continuation and any unlisted value all map to Undefined.
    /// </summary>
    private static SemanticType ConvertType(ipl.NodeType type)
    {
        switch (type)
        {
            case ipl.NodeType.Terminal:
                return SemanticType.Soma;
            case ipl.NodeType.Dendrite:
                return SemanticType.Dendrite;
            case ipl.NodeType.Spine:
                return SemanticType.Spine;
            case ipl.NodeType.Axon:
                return SemanticType.Axon;
            default:
            case ipl.NodeType.Root:
            case ipl.NodeType.Continuation:
                return SemanticType.Undefined;
        }
    }
}

/*
 * Describes a subset of one trace component's nodes and edges and can deep-copy it into a new
 * component. Complete marks a subset that covers the whole component. Clone records every
 * original-to-copy pair in a shared mapping, so later copies can refer to earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    public class TraceComponentSubset
    {
        public bool Complete;

        internal TraceComponentSubset(TraceComponent component, ISet<TraceBase> connectedParts)
        {
            Component = component;
            // Keeps the component's own order and only the parts found in connectedParts; Complete
            // holds when both counts match the full component.
            Nodes = component.Nodes.Where(node => connectedParts.Contains(node)).ToArray();
            Edges = component.Edges.Where(edge => connectedParts.Contains(edge)).ToArray();
            Complete = component.Nodes.Length == Nodes.Length && component.Edges.Length == Edges.Length;
        }

        internal TraceComponentSubset(TraceComponent component, TraceNode[] nodes, TraceEdge[] edges)
        {
            Component = component;
            Nodes = nodes;
            Edges = edges;
            Complete = true;
        }

        public TraceComponent Component { get; }
        public TraceNode[] Nodes { get; internal set; }
        public TraceEdge[] Edges { get; internal set; }

        internal TraceComponentSubset Clone(Dictionary<TraceBase, TraceBase> mapping)
        {
            var comp = new TraceComponent(-1, Component.Type, Component.Color, Component.ReferenceObjectId);
            mapping[Component] = comp;

            // Nodes are copied first, together with branch depth and level, and recorded in
            // mapping so that the edges can be pointed at the copies.
            var nodes = Nodes.Select(node =>
            {
                var n = new TraceNode(-1, node.Position, node.Type, node.Color, node.ReferenceObjectId);
                n.BranchDepth = node.BranchDepth;
                n.BranchLevel = node.BranchLevel;
                mapping[node] = n;
                return n;
            }).ToArray();

            var edges = Edges.Select(edge =>
            {
                // An edge's end nodes must already be in mapping, from this subset or an earlier
                // clone, or the lookup throws; the supporting point array is copied, not shared.
                var e = new TraceEdge(-1, mapping[edge.StartNode] as TraceNode, (mapping[edge.EndNode] as TraceNode), edge.Directed, (TracePoint[])edge.SupportingPoints.Clone(), edge.Color, edge.ReferenceObjectId);
                mapping[edge] = e;
                return e;
            }).ToArray();

            // The copy is always marked complete, since it holds every part of its new component.
            return new TraceComponentSubset(comp, nodes, edges);
        }
    }
}

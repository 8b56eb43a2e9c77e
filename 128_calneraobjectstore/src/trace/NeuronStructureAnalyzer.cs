using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.trace
{
    /// <summary>
    /// Derives node types, branch levels and branch depths for a neuron trace; the first pass
    /// orders children by path length, later passes by existing branch level.
    /// </summary>
    internal class NeuronStructureAnalyzer
    {
        public static void InitializeStructuralInformation(TraceLayout layout, double[] pixelSize)
        {
            // Incoming and outgoing edge lookups below go through the augmented trace, so it is
            // built once per call.
            AugmentedTrace trace = AugmentedTrace.AugmentTrace(layout.Trace);

            // Calculate distances from leaves to start node of the sub-graph
            Dictionary<TraceBase, double> distances = new Dictionary<TraceBase, double>();
            // Each leaf seeds a walk towards the root; a node reached from several leaves keeps
            // the longest path length.
            foreach (TraceNode leaf in trace.Leaves)
            {
                distances[leaf] = 0;
                CalculateDistances(trace, leaf, distances, pixelSize);
            }

            // A node without incoming edges is a root; otherwise it is a branch with two or more
            // outgoing edges, support with one, leaf with none.
            foreach (TraceNode traceNode in trace.Trace.Components.SelectMany(comp => comp.Nodes))
            {
                if (trace.GetIncomingEdgeCount(traceNode) > 0)
                {
                    TraceEdge[] edges = trace.GetOutgoingEdges(traceNode);
                    if (edges.Length > 1)
                    {
                        traceNode.Type = NodeType.Branch;
                    }
                    else if (edges.Length == 1)
                    {
                        traceNode.Type = NodeType.Support;
                    }
                    else
                    {
                        traceNode.Type = NodeType.Leaf;
                    }
                }
                else
                {
                    traceNode.Type = NodeType.Root;
                }
            }

            // Calculate branch number and branch depth for all nodes
            foreach (TraceNode root in trace.Roots)
            {
                root.BranchDepth = 0;
                root.BranchLevel = 0;
                // Negating the distance makes OrderBy put the child with the longest path first,
                // so the longest path keeps the parent's branch level and shorter siblings get
                // higher levels.
                UpdateStructuralInformation(trace, root, edge => -distances[edge.EndNode]);
            }
        }

        /// <summary>
        /// Reset all information of an existing neuron: types are set new, branch level and depth are recalculated.
        /// </summary>
        /// <param name="layout"></param>
        public static void ReinitializeStructuralInformation(TraceLayout layout)
        {
            var trace = AugmentedTrace.AugmentTrace(layout.Trace);
            foreach (TraceNode traceNode in trace.Trace.Components.SelectMany(comp => comp.Nodes))
            {
                if (trace.GetIncomingEdgeCount(traceNode) > 0)
                {
                    TraceEdge[] edges = trace.GetOutgoingEdges(traceNode);
                    if (edges.Length > 1)
                    {
                        traceNode.Type = NodeType.Branch;
                    }
                    else if (edges.Length == 1)
                    {
                        traceNode.Type = NodeType.Support;
                    }
                    else
                    {
                        traceNode.Type = NodeType.Leaf;
                    }
                }
                else
                {
                    traceNode.Type = NodeType.Root;
                }
            }

            // Calculate branch number and branch depth for all nodes
            foreach (TraceNode root in trace.Roots)
            {
                root.BranchDepth = 0;
                root.BranchLevel = 0;
                // Ordering by existing branch level keeps the previous level order of siblings
                // when recomputing.
                UpdateStructuralInformation(trace, root, edge => edge.EndNode.BranchLevel);
            }
        }

        #region Private Functions

        /// <summary>
        /// Calculate the geometric distances from every single leaf to the sub-graph's start node.
        /// </summary>
        /// <param name="trace">The trace containing leaf <paramref name="node"/>.</param>
        /// <param name="node">The root of a sub-graph.</param>
        /// <param name="distances">A dictionary mapping nodes and edges to there distance from the end of the respective hierarchy</param>
        private static void CalculateDistances(AugmentedTrace trace, TraceNode node, Dictionary<TraceBase, double> distances, double[] pixelSize)
        {
            // The node's distance must already be present; the caller sets leaves to 0 before the
            // first call.
            double distance = distances[node];
            foreach (TraceEdge incomingEdge in trace.GetIncoming(node))
            {
                double edgeDistance;
                // Edge lengths are cached under the edge itself, so each edge is measured once
                // even when reached from several leaves.
                if (!distances.TryGetValue(incomingEdge, out edgeDistance))
                {
                    edgeDistance = CalculateDistance(incomingEdge, pixelSize);
                    distances[incomingEdge] = edgeDistance;
                }

                double newDistance = distance + edgeDistance;
                double startDistance;
                // A start node is set and revisited when it is unknown or its stored distance is
                // not greater, so equal distances recurse again; the largest distance from any
                // leaf wins.
                if (!distances.TryGetValue(incomingEdge.StartNode, out startDistance) || !(startDistance > newDistance))
                {
                    distances[incomingEdge.StartNode] = newDistance;
                    CalculateDistances(trace, incomingEdge.StartNode, distances, pixelSize);
                }
            }
        }

        /// <summary>
        /// Calculates the cartesian length of the given path from start node to end node, including all supporting
        /// points.
        /// </summary>
        /// <param name="edge">The respective path.</param>
        /// <param name="pixelSize">The size of one pixel in x, y and z direction.</param>
        /// <returns>A scalar of the distance of the given path in 3d space in micrometer.</returns>
        private static double CalculateDistance(TraceEdge edge, double[] pixelSize)
        {
            // Sums the segment lengths along start node, each supporting point in order, then end
            // node; with no supporting points it is the straight distance.
            double distance = 0.0;
            TracePoint p1 = edge.StartNode.Position;
            foreach (TracePoint p2 in edge.SupportingPoints)
            {
                distance += CalculateDistance(p1, p2, pixelSize);
                p1 = p2;
            }
            distance += CalculateDistance(p1, edge.EndNode.Position, pixelSize);
            return distance;
        }

        /// <summary>
        /// Calculates the distances between two points respecting a possible anisotropy in image data.
        /// </summary>
        /// <param name="p1">Source point of the distance to measure.</param>
        /// <param name="p2">Target point of the distance to measure.</param>
        /// <param name="pixelSize">The size of one pixel in x, y and z direction.</param>
        /// <returns>Returns a scalar value of the distance between p1 and p2.</returns>
        private static double CalculateDistance(TracePoint p1, TracePoint p2, double[] pixelSize)
        {
            // Each axis is scaled by its pixel size before Pythagoras, so pixelSize must hold at
            // least three entries; e.g. a step of 1 in z with size 2.0 counts as 2.0.
            double xDistance = (p1.X - p2.X) * pixelSize[0];
            double yDistance = (p1.Y - p2.Y) * pixelSize[1];
            double zDistance = (p1.Z - p2.Z) * pixelSize[2];
            return Math.Sqrt(xDistance * xDistance + yDistance * yDistance + zDistance * zDistance);
        }

        /// <summary>
        /// Updates information of nodes in the context of a complete <see cref="AugmentedTrace"/>.
        ///
        /// Note that it is possible that a part of the neuron structure becomes unconnected (i.e.,
        /// a component is split into two new components). 
        /// </summary>
        /// <param name="trace">The underlying augmented trace.</param>
        /// <param name="nodes">All nodes that should receive an update of their information.</param>
        public static void UpdateStructuralInformation(AugmentedTrace trace, IEnumerable<TraceNode> nodes)
        {
            // Duplicate input nodes collapse into one set.
            HashSet<TraceNode> nodeSet = new HashSet<TraceNode>(nodes);
            HashSet<TraceNode> rootsToUpdate = new HashSet<TraceNode>();

            // Create set of start nodes of edges having an end node within the given set.
            // As those edges have been changed, their neighborhood contexts are starting points for updates.
            foreach (TraceNode node in nodeSet)
            {
                if (trace.GetIncomingEdgeCount(node) > 0)
                {
                    TraceEdge[] edges = trace.GetOutgoingEdges(node);
                    if (edges.Length > 1)
                    {
                        node.Type = NodeType.Branch;
                    }
                    else if (edges.Length == 1)
                    {
                        node.Type = NodeType.Support;
                    }
                    else
                    {
                        node.Type = NodeType.Leaf;
                    }
                }
                else
                {
                    // A node that lost all incoming edges becomes a new root with level and depth
                    // reset to 0.
                    node.Type = NodeType.Root;
                    node.BranchDepth = 0;
                    node.BranchLevel = 0;
                }

                IEnumerable<TraceEdge> edgesIn = trace.GetIncoming(node);
                if (!edgesIn.Any())
                {
                    rootsToUpdate.Add(node);
                }
                else
                {
                    foreach (TraceEdge edge in edgesIn)
                    {
                        // Predecessors outside the set are restart points, since the changed
                        // node's level and depth depend on them; predecessors inside the set are
                        // reached from their own restart point.
                        if (!nodeSet.Contains(edge.StartNode))
                        {
                            rootsToUpdate.Add(edge.StartNode);
                        }
                    }
                }
            }

            // Update parts of the graph using the contexts identified above.
            foreach (TraceNode root in rootsToUpdate)
            {
                UpdateStructuralInformation(trace, root, edge => edge.EndNode.BranchLevel);
            }
        }

        /// <summary>
        /// Updates the structural information of a given node and all its descendants.
        /// </summary>
        /// <param name="trace">The underlying augmented graph.</param>
        /// <param name="node">The root of a hierarchy whose information shall be updated.</param>
        /// <param name="edgeSorter">A sorting method to order edges according to some given criterion. (As, e.g.,
        /// the distance to end nodes.)</param>
        private static void UpdateStructuralInformation(AugmentedTrace trace, TraceNode node, Func<TraceEdge, double> edgeSorter)
        {
            // Children inherit the current level in turn; after each child the level rises by 1,
            // or by 0 inside soma and spine components. E.g. three dendrite children of a level-2
            // node get 2, 3 and 4.
            int branchLevel = node.BranchLevel;
            int branchDepth = node.BranchDepth;
            SemanticType type = trace.GetComponentType(node);
            // Soma and spine components do not count towards branch levels.
            int dBranchLevel = (type == SemanticType.Soma || type == SemanticType.Spine) ? 0 : 1; // 0 for soma and spine components, otherwise 1

            foreach (TraceEdge edge in trace.GetOutgoingEdges(node).OrderBy(edgeSorter))
            {
                edge.EndNode.BranchLevel = branchLevel;
                edge.EndNode.BranchDepth = GetIncreasedBranchDepth(trace, node, branchDepth);
                UpdateStructuralInformation(trace, edge.EndNode, edgeSorter);
                branchLevel += dBranchLevel;
            }
            // Connections to other components are visited after edges within the component and
            // continue the same level counter; a child in a spine component does not raise the
            // level for later siblings.
            foreach (TraceEdge edge in trace.GetOutgoingConnections(node).OrderBy(edgeSorter))
            {
                edge.EndNode.BranchLevel = branchLevel;
                edge.EndNode.BranchDepth = GetIncreasedBranchDepth(trace, node, branchDepth);
                UpdateStructuralInformation(trace, edge.EndNode, edgeSorter);
                branchLevel += trace.GetComponentType(edge.EndNode) == SemanticType.Spine ? 0 : dBranchLevel;
            }
        }

        /// <summary>
        /// Depth grows by one only when leaving a branch node outside soma and spine components;
        /// support and leaf nodes pass their depth on unchanged.
        /// </summary>
        private static int GetIncreasedBranchDepth(AugmentedTrace trace, TraceNode node, int branchDepth)
        {
            if (trace.GetComponentType(node) == SemanticType.Soma)
            {
                return branchDepth;
            }

            if (trace.GetComponentType(node) == SemanticType.Spine)
            {
                return branchDepth;
            }

            if (node.Type == NodeType.Support || node.Type == NodeType.Leaf)
            {
                return branchDepth;
            }

            return branchDepth + 1;
        }

        #endregion
    }
}

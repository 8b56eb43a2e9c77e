/*
 * Repairs a trace graph through an AugmentedTrace view in four ordered passes. First, points and
 * nodes with out-of-range values are removed; next, connections between components of the same
 * type become edges and their components merge. Then components are split into their
 * edge-connected parts, and finally nodes that merely pass one edge on to another are folded into
 * a single edge. Merging comes before splitting so that the split, which follows only edges, keeps
 * the formerly connected nodes together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore.trace;


namespace calnera.objectstore.commands.trace
{
    public class TraceStructureNormalizer
    {
        /// <summary>
        /// Any coordinate whose absolute value exceeds this bound, and any radius above it, counts
        /// as invalid.
        /// </summary>
        private const int MaxCoord = 1000000;
        
        public static void Normalize(TraceLayout layout)
        {
            AugmentedTrace trace = AugmentedTrace.AugmentTrace(layout.Trace);

            #region repair invalid positions

            RemoveInvalidPositions(trace);

            #endregion

            #region fix false component connections of nodes in the same component

            JoinComponents(trace);

            #endregion

            #region split only connected components components into multiple components

            SplitComponents(trace);

            #endregion

            #region fix false branching nodes = connecting two different edges

            JoinFalseBranchingNodes(trace);

            #endregion
        }

        /// <summary>
        /// Invalid supporting points are filtered out of connections and edges before nodes are
        /// handled, so each replacement node below sits on a point that already passed IsInvalid.
        /// Edge changes for a node apply at once. Connection changes and the removal of invalid
        /// nodes are collected and applied once per component.
        /// </summary>
        private static void RemoveInvalidPositions(AugmentedTrace trace)
        {
            foreach (TraceComponentConnection connection in trace.Trace.ComponentConnections.Where(
                    conn => conn.SupportingPoints.Any(IsInvalid)))
            {
                TraceEdge edge = (TraceEdge)connection;
                edge.SupportingPoints = edge.SupportingPoints.Where(point => !IsInvalid(point)).ToArray();
            }

            foreach (TraceComponent component in trace.Trace.Components)
            {
                foreach (TraceEdge edge in component.Edges.Where(e => e.SupportingPoints.Any(IsInvalid)))
                {
                    edge.SupportingPoints = edge.SupportingPoints.Where(point => !IsInvalid(point)).ToArray();
                }

                var invalidNodes = component.Nodes.Where(node => IsInvalid(node.Position)).ToArray();

                var addedConnections = new List<TraceComponentConnection>();
                var removedConnections = new List<TraceComponentConnection>();

                foreach (var node in invalidNodes)
                {
                    var removedEdges = new List<TraceEdge>();
                    var replacementNodes = new List<TraceNode>();
                    var addedEdges = new List<TraceEdge>();

                    // Each edge leaving an invalid node is cut back to start at its first
                    // supporting point. That point becomes a new node with id -1 and the old
                    // node's type and color. Example: invalid N → M with points [a,b,c] becomes
                    // node(a) → M with [b,c]. An edge with no supporting points is dropped without
                    // replacement.
                    foreach (var outgoingEdge in trace.GetOutgoingEdges(node))
                    {
                        removedEdges.Add(outgoingEdge);

                        if (outgoingEdge.SupportingPoints.Length > 0)
                        {
                            TraceNode replacementNode = new TraceNode(-1, outgoingEdge.SupportingPoints[0], node.Type, node.Color, 0);

                            replacementNodes.Add(replacementNode);

                            TraceEdge replacementEdge = new TraceEdge(
                                -1,
                                replacementNode,
                                outgoingEdge.EndNode,
                                outgoingEdge.Directed,
                                outgoingEdge.SupportingPoints.Skip(1).ToArray(),
                                outgoingEdge.Color,
                                outgoingEdge.ReferenceObjectId);

                            addedEdges.Add(replacementEdge);
                        }
                    }

                    // Mirrors the outgoing case: the last supporting point becomes the new end
                    // node and is dropped from the edge's points.
                    foreach (var incomingEdge in trace.GetIncomingEdges(node))
                    {
                        removedEdges.Add(incomingEdge);

                        if (incomingEdge.SupportingPoints.Length > 0)
                        {
                            TraceNode replacementNode = new TraceNode(-1, incomingEdge.SupportingPoints.Last(), node.Type, node.Color, 0);

                            replacementNodes.Add(replacementNode);

                            TraceEdge replacementEdge = new TraceEdge(
                                -1,
                                incomingEdge.StartNode,
                                replacementNode,
                                incomingEdge.Directed,
                                incomingEdge.SupportingPoints.Take(incomingEdge.SupportingPoints.Length-1).ToArray(),
                                incomingEdge.Color,
                                incomingEdge.ReferenceObjectId);

                            addedEdges.Add(replacementEdge);
                        }
                    }

                    // Connections at the node are replaced the same way and keep both components.
                    // Their changes wait until all invalid nodes of this component are processed.
                    foreach (var outgoingConnection in trace.GetOutgoingConnections(node))
                    {
                        removedConnections.Add(outgoingConnection);

                        if (outgoingConnection.SupportingPoints.Length > 0)
                        {
                            TraceNode replacementNode = new TraceNode(-1, outgoingConnection.SupportingPoints[0], node.Type, node.Color, 0);

                            replacementNodes.Add(replacementNode);

                            TraceComponentConnection replacementConnection = new TraceComponentConnection(
                                -1,
                                outgoingConnection.StartComponent,
                                replacementNode,
                                outgoingConnection.EndComponent,
                                outgoingConnection.EndNode,
                                outgoingConnection.Directed,
                                outgoingConnection.SupportingPoints.Skip(1).ToArray(),
                                outgoingConnection.Color,
                                outgoingConnection.ReferenceObjectId);

                            addedConnections.Add(replacementConnection);
                        }
                    }

                    foreach (var incomingConection in trace.GetIncomingConnections(node))
                    {
                        removedConnections.Add(incomingConection);

                        if (incomingConection.SupportingPoints.Length > 0)
                        {
                            TraceNode replacementNode = new TraceNode(-1, incomingConection.SupportingPoints.Last(), node.Type, node.Color, 0);

                            replacementNodes.Add(replacementNode);

                            TraceComponentConnection replacementConnection = new TraceComponentConnection(
                                -1,
                                incomingConection.StartComponent,
                                incomingConection.StartNode,
                                incomingConection.EndComponent,
                                replacementNode,
                                incomingConection.Directed,
                                incomingConection.SupportingPoints.Take(incomingConection.SupportingPoints.Length-1).ToArray(),
                                incomingConection.Color,
                                incomingConection.ReferenceObjectId);

                            addedConnections.Add(replacementConnection);
                        }
                    }

                    trace.RemoveEdges(removedEdges.ToArray());
                    trace.AddNodes(component, replacementNodes.ToArray());
                    trace.AddEdges(addedEdges.ToArray());

                }

                trace.RemoveConnections(removedConnections.ToArray());
                trace.RemoveNodes(component, invalidNodes);
                trace.AddConnections(addedConnections.ToArray());
            }
        }

        /// <summary>
        /// NaN makes every comparison false, so a NaN coordinate or radius is not reported as
        /// invalid.
        /// </summary>
        private static bool IsInvalid(TracePoint point)
        {
            if (Math.Abs(point.X) > MaxCoord) return true;
            if (Math.Abs(point.Y) > MaxCoord) return true;
            if (Math.Abs(point.Z) > MaxCoord) return true;
            if ((point.Radius < 0) || (point.Radius > MaxCoord)) return true;

            return false;
        }

        /// <summary>
        /// All false connections are removed before any merge, then each is re-added as an edge
        /// with its id, points, color and reference object id. Components are looked up per
        /// connection after earlier merges, so chains resolve: connections A→B and B→C first move B
        /// into A, then find B's node already in A and move C into A. A connection inside one
        /// component only turns into an edge.
        /// </summary>
        private static void JoinComponents(AugmentedTrace trace)
        {
            var falseConnections = trace.Trace.ComponentConnections.Where(IsFalseConnection).ToArray();

            trace.RemoveConnections(falseConnections);

            foreach (TraceComponentConnection falseConnection in falseConnections)
            {
                TraceComponent component1 = trace.GetComponent(falseConnection.StartNode);
                TraceComponent component2 = trace.GetComponent(falseConnection.EndNode);

                if (component1 != component2)
                {
                    trace.MoveToComponent(component2, component2.Nodes, component2.Edges, component1, true);

                    trace.RemoveComponent(component2);
                }
                
                // add in any case as edge
                trace.AddEdges(new TraceEdge(
                    falseConnection.Id,
                    falseConnection.StartNode,
                    falseConnection.EndNode,
                    falseConnection.Directed,
                    falseConnection.SupportingPoints,
                    falseConnection.Color,
                    falseConnection.ReferenceObjectId
                    ));
            }
        }

        private static bool IsFalseConnection(TraceComponentConnection connection)
        {
            // Any connection whose two end components share a Type is treated as false, whatever
            // its other attributes.
            return connection.StartComponent.Type == connection.EndComponent.Type;
        }

        private static void SplitComponents(AugmentedTrace trace)
        {
            var components = trace.Trace.Components;

            foreach (TraceComponent component in components)
            {
                SplitComponent(trace, component);
            }
        }

        /// <summary>
        /// Breadth-first search over edges in both directions groups the component's nodes into
        /// edge-connected parts. globallyDone holds both nodes and edges, so each is taken once.
        /// The first part stays in the original component, and each further part moves to a new
        /// component with id -1 and the same type, color and reference object id. Example: nodes
        /// {1,2,3,4} with edges 1–2 and 3–4 leave {1,2} in place and move {3,4}. A node with no
        /// edges becomes a part of its own.
        /// </summary>
        private static void SplitComponent(AugmentedTrace trace, TraceComponent component)
        {
            bool isFirst = true;
            var globallyDone = new HashSet<TraceBase>();

            foreach (TraceNode node in component.Nodes)
            {
                if (!globallyDone.Contains(node))
                {
                    var componentNodes = new List<TraceNode>();
                    var componentEdges = new List<TraceEdge>();

                    var nodeQueue = new Queue<TraceNode>();

                    globallyDone.Add(node);
                    componentNodes.Add(node);
                    nodeQueue.Enqueue(node);

                    while (nodeQueue.Count > 0)
                    {
                        var currentNode = nodeQueue.Dequeue();

                        foreach (var incomingEdge in trace.GetIncomingEdges(currentNode))
                        {
                            if (!globallyDone.Contains(incomingEdge))
                            {
                                globallyDone.Add(incomingEdge);
                                componentEdges.Add(incomingEdge);

                                if (!globallyDone.Contains(incomingEdge.StartNode))
                                {
                                    globallyDone.Add(incomingEdge.StartNode);
                                    componentNodes.Add(incomingEdge.StartNode);
                                    nodeQueue.Enqueue(incomingEdge.StartNode);
                                }
                            }
                        }

                        foreach (var outgoingEdge in trace.GetOutgoingEdges(currentNode))
                        {
                            if (!globallyDone.Contains(outgoingEdge))
                            {
                                globallyDone.Add(outgoingEdge);
                                componentEdges.Add(outgoingEdge);

                                if (!globallyDone.Contains(outgoingEdge.EndNode))
                                {
                                    globallyDone.Add(outgoingEdge.EndNode);
                                    componentNodes.Add(outgoingEdge.EndNode);
                                    nodeQueue.Enqueue(outgoingEdge.EndNode);
                                }
                            }
                        }
                    }

                    if (isFirst)
                    {
                        // can continue using the original instance
                        isFirst = false;
                    }
                    else
                    {
                        TraceComponent newComponent = new TraceComponent(-1, component.Type, component.Color, component.ReferenceObjectId);
                        trace.AddComponent(newComponent);

                        trace.MoveToComponent(component, componentNodes.ToArray(), componentEdges.ToArray(), newComponent, true);
                    }
                }
            }
        }

        private static void JoinFalseBranchingNodes(AugmentedTrace trace)
        {
            // Candidates are collected up front, but each node's edges are read again when it is
            // processed, so runs of pass-through nodes collapse: A→N1→N2→B first becomes A→N2,
            // then A→B.
            var falseBranchingNodes = trace.Trace.Components.SelectMany(comp => comp.Nodes).Where(node => IsFalseBranchingNode(trace, node)).ToArray();

            foreach (TraceNode falseBranchingNode in falseBranchingNodes)
            {
                // The self-loop check below stops a cycle whose other nodes were already folded
                // away from being folded into itself. For example, N1→N2→N1 reduces to N2→N2,
                // which is then kept.
                TraceEdge incomingEdge = trace.GetIncomingEdges(falseBranchingNode).First();
                TraceEdge outgoingEdge = trace.GetOutgoingEdges(falseBranchingNode).First();

                // a node whose only edge loops back to itself is kept as it is
                if (incomingEdge.StartNode == falseBranchingNode || outgoingEdge.EndNode == falseBranchingNode) continue;

                // remove old edges
                trace.RemoveEdges(incomingEdge, outgoingEdge);

                // remove the node
                trace.RemoveNodes(trace.GetComponent(falseBranchingNode), falseBranchingNode);

                // combine the supporting points of the old edges and put the combination into a new edge
                TracePoint[] combined = incomingEdge.SupportingPoints.Concat(new TracePoint[] { falseBranchingNode.Position }).Concat(outgoingEdge.SupportingPoints).ToArray();

                // The merged edge runs from the incoming edge's start to the outgoing edge's end
                // and keeps the incoming edge's id, direction, color and reference object id. It
                // carries the incoming points, then the removed node's position, then the outgoing
                // points: A→N [p] and N→B [q] give A→B [p, N, q].
                trace.AddEdges(new TraceEdge(incomingEdge.Id, incomingEdge.StartNode, outgoingEdge.EndNode, incomingEdge.Directed, combined, incomingEdge.Color, incomingEdge.ReferenceObjectId));
            }
        }

        /// <summary>
        /// A node qualifies only if it has no component connections and exactly one incoming and
        /// one outgoing edge.
        /// </summary>
        private static bool IsFalseBranchingNode(AugmentedTrace trace, TraceNode node)
        {
            if (trace.HasConnections(node)) return false;

            return (trace.GetIncomingEdgeCount(node) == 1) && (trace.GetOutgoingEdgeCount(node) == 1);
        }
    }
}

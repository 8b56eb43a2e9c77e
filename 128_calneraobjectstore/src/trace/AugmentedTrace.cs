/*
 * Wraps a Trace with a per-node index that records each node's owning component and its incoming
 * and outgoing edges and component connections, so graph queries do not have to scan the component
 * arrays. AugmentTrace builds that index once from the trace. The query methods read only the
 * index, so a node absent from it gets null, SemanticType.None, empty arrays, empty sequences,
 * false or 0. The Add, Remove and Move methods change the trace arrays and the index together.
 * After adding or removing edges or connections, they call
 * TraceStructureAnalyzer.UpdateStructuralInformation on the affected endpoint nodes. Ids for new
 * objects come from one counter seeded above the largest id found anywhere in the trace.
 */
using calnera.objectstore;
using calnera.objectstore.trace.analyzer;
using calnera.objectstore.trace.io;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.trace
{
    public class AugmentedTrace
    {
        #region FIELDS

        /// <summary>
        /// Keyed by node. After AugmentTrace, every node listed in any component's Nodes has an
        /// entry, and every other lookup in the class depends on this map staying in step with the
        /// trace arrays.
        /// </summary>
        private Dictionary<TraceNode, NodeInformation> m_nodeInformation = new Dictionary<TraceNode, NodeInformation>();
        /// <summary>
        /// Next id to hand out to an object whose id is zero or negative. Nodes, edges, components
        /// and connections all draw from this single counter, so their ids share one number space.
        /// </summary>
        private int m_nextId;

        #endregion FIELDS

        #region CREATION

        /// <summary>
        /// The passes must run in this order. Nodes must be indexed before edges and connections
        /// are attached to them, and all attachments must exist before Roots and Leaves are derived
        /// from them.
        /// </summary>
        public static AugmentedTrace AugmentTrace(Trace trace)
        {
            AugmentedTrace augmentation = new AugmentedTrace();

            augmentation.Trace = trace;

            //
            // Assign nodes to components
            //
            foreach (TraceComponent component in trace.Components)
                foreach (TraceNode node in component.Nodes)
                    augmentation.m_nodeInformation[node] = new NodeInformation(component);

            //
            // Assign edges to their connected nodes
            //
            foreach (TraceEdge edge in trace.Components.SelectMany(comp => comp.Edges))
            {
                // The dictionary indexer throws KeyNotFoundException if an edge endpoint is not
                // listed in any component's Nodes.
                augmentation.m_nodeInformation[edge.StartNode].AddOutgoing(edge);
                augmentation.m_nodeInformation[edge.EndNode].AddIncoming(edge);
            }

            //
            // Assign connections to their connected nodes
            //
            foreach (TraceComponentConnection connection in trace.ComponentConnections)
            {
                // Connections are indexed on the same NodeInformation objects as edges, but in
                // their own lists, which is why the query methods offer edge-only, connection-only
                // and combined forms.
                augmentation.m_nodeInformation[connection.StartNode].AddOutgoing(connection);
                augmentation.m_nodeInformation[connection.EndNode].AddIncoming(connection);
            }

            //
            // Extract roots and leaves
            //
            augmentation.Roots = trace.Components.SelectMany(comp => comp.Nodes).Where(node => !augmentation.HasIncoming(node)).ToArray();
            // Roots are nodes with no incoming edge or connection, and Leaves are nodes with no
            // outgoing one, so an isolated node lands in both arrays. Both arrays are assigned
            // only here; the mutation methods below do not reassign them.
            augmentation.Leaves = trace.Components.SelectMany(comp => comp.Nodes).Where(node => !augmentation.HasOutgoing(node)).ToArray();

            //
            // Extract max id
            //
            augmentation.m_nextId = ExtractMaxId(trace) + 1;

            return augmentation;
        }

        /// <summary>
        /// Takes the largest id over all nodes, edges, components and connections, starting from 0.
        /// An empty trace yields 0, so the first generated id is 1. Example: node ids 3 and 7, edge
        /// id 9, component id 2 and connection id 5 give 9, and m_nextId becomes 10. Negative ids
        /// never lower the result below 0.
        /// </summary>
        private static int ExtractMaxId(Trace trace)
        {
            int maxId = 0;
            if (trace.Components.Any())
            {
                foreach (TraceComponent comp in trace.Components)
                {
                    // The Any() guards matter because Enumerable.Max on an empty sequence throws
                    // InvalidOperationException.
                    if (comp.Nodes.Any())
                        maxId = Math.Max(maxId, comp.Nodes.Max(node => node.Id));

                    if (comp.Edges.Any())
                        maxId = Math.Max(maxId, comp.Edges.Max(edge => edge.Id));

                    // The component's own id counts even when the component has no nodes or edges.
                    maxId = Math.Max(maxId, comp.Id);
                }
            }

            if (trace.ComponentConnections.Any())
                maxId = Math.Max(maxId, trace.ComponentConnections.Max(conn => conn.Id));

            return maxId;
        }

        /// <summary>
        /// A positive targetId is kept unchanged and pushes the counter past it, while zero or a
        /// negative value gets a fresh id. Example with m_nextId at 10: target 15 returns 15 and
        /// sets the counter to 16; target 4 returns 4 and leaves it at 10; target 0 returns 10 and
        /// moves it to 11. An explicit positive id is returned as is, even if another object
        /// already uses it.
        /// </summary>
        private int GetNextId(int targetId)
        {
            if (targetId > 0)
            {
                m_nextId = Math.Max(m_nextId, targetId + 1);
                return targetId;
            }

            return m_nextId++;
        }

        #endregion CREATION

        #region PROPERTIES

        public Trace Trace { get; private set; }

        /// <summary>
        /// Snapshots taken in AugmentTrace; see the note there on when they are assigned.
        /// </summary>
        public TraceNode[] Roots { get; private set; }
        public TraceNode[] Leaves { get; private set; }

        #endregion PROPERTIES

        #region NODES

        public bool Contains(TraceNode node)
        {
            return m_nodeInformation.ContainsKey(node);
        }

        /// <summary>
        /// Returns null for a node that is not in the index.
        /// </summary>
        public TraceComponent GetComponent(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.Component;
            else
                return null;
        }

        public SemanticType GetComponentType(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.Component.Type;
            else
                return SemanticType.None;
        }

        #endregion NODES

        #region EDGES

        /// <summary>
        /// For an unknown node, returns the shared Trace.NoEdges rather than null, so callers can
        /// read Length or iterate without a null check.
        /// </summary>
        public TraceEdge[] GetIncomingEdges(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.IncomingEdges;

            return Trace.NoEdges;
        }

        /// <summary>
        /// Goes through GetIncomingEdges, so an unknown node counts as 0.
        /// </summary>
        public int GetIncomingEdgeCount(TraceNode node)
        {
            return GetIncomingEdges(node).Length;
        }

        public bool HasIncomingEdges(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.IncomingEdges.Length > 0;

            return false;
        }

        public TraceEdge[] GetOutgoingEdges(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.OutgoingEdges;

            return Trace.NoEdges;
        }

        public int GetOutgoingEdgeCount(TraceNode node)
        {
            return GetOutgoingEdges(node).Length;
        }

        public bool HasOutgoingEdges(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.OutgoingEdges.Length > 0;

            return false;
        }

        /// <summary>
        /// An iterator: the lookup runs only when the sequence is enumerated, so the result
        /// reflects the index at that moment. Incoming edges come first, then outgoing ones.
        /// </summary>
        public IEnumerable<TraceEdge> GetEdges(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                foreach (TraceEdge edge in info.IncomingEdges) yield return edge;
                foreach (TraceEdge edge in info.OutgoingEdges) yield return edge;
            }
        }

        /// <summary>
        /// True when the node has at least one edge in either direction. Connections are ignored
        /// here.
        /// </summary>
        public bool HasEdges(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                if (info.IncomingEdges.Length > 0)
                    return true;
                if (info.OutgoingEdges.Length > 0)
                    return true;
            }

            return false;
        }

        #endregion EDGES

        #region CONNECTIONS

        /// <summary>
        /// For an unknown node, returns Trace.NoConnections, mirroring the edge getters.
        /// </summary>
        public TraceComponentConnection[] GetIncomingConnections(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.IncomingConnections;

            return Trace.NoConnections;
        }

        public int GetIncomingConnectionCount(TraceNode node)
        {
            return GetIncomingConnections(node).Length;
        }

        public bool HasIncomingConnections(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.IncomingConnections.Length > 0;

            return false;
        }

        public TraceComponentConnection[] GetOutgoingConnections(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.OutgoingConnections;

            return Trace.NoConnections;
        }

        public int GetOutgoingConnectionCount(TraceNode node)
        {
            return GetOutgoingConnections(node).Length;
        }

        /// <summary>
        /// Considers connections in either direction and ignores ordinary edges.
        /// </summary>
        public bool HasConnections(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                if (info.IncomingConnections.Length > 0)
                    return true;
                if (info.OutgoingConnections.Length > 0)
                    return true;
            }

            return false;
        }

        public IEnumerable<TraceComponentConnection> GetConnections(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                foreach (TraceComponentConnection connection in info.IncomingConnections) yield return connection;
                foreach (TraceComponentConnection connection in info.OutgoingConnections) yield return connection;
            }
        }

        #endregion CONNECTIONS

        #region WHOLE

        /// <summary>
        /// Counts both edges and connections. AugmentTrace uses this to decide which nodes are
        /// Roots.
        /// </summary>
        public bool HasIncoming(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                if (info.IncomingEdges.Length > 0)
                    return true;
                if (info.IncomingConnections.Length > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Connections can be yielded as TraceEdge because TraceComponentConnection derives from
        /// TraceEdge. Edges come first, then connections.
        /// </summary>
        public IEnumerable<TraceEdge> GetIncoming(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                foreach (TraceEdge edge in info.IncomingEdges) yield return edge;
                foreach (TraceComponentConnection connection in info.IncomingConnections) yield return connection;
            }
        }

        public int GetIncomingCount(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.IncomingEdges.Length + info.IncomingConnections.Length;

            return 0;
        }

        /// <summary>
        /// The outgoing counterpart of HasIncoming, used by AugmentTrace to decide which nodes are
        /// Leaves.
        /// </summary>
        public bool HasOutgoing(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                if (info.OutgoingEdges.Length > 0)
                    return true;
                if (info.OutgoingConnections.Length > 0)
                    return true;
            }

            return false;
        }

        public IEnumerable<TraceEdge> GetOutgoing(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                foreach (TraceEdge edge in info.OutgoingEdges) yield return edge;
                foreach (TraceComponentConnection connection in info.OutgoingConnections) yield return connection;
            }
        }
        public int GetOutgoingCount(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.OutgoingEdges.Length + info.OutgoingConnections.Length;

            return 0;
        }

        /// <summary>
        /// Yields in a fixed order: incoming edges, outgoing edges, incoming connections, outgoing
        /// connections. Like the other iterators, the lookup is deferred until enumeration.
        /// </summary>
        public IEnumerable<TraceEdge> GetEdgesAndConnections(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                foreach (TraceEdge edge in info.IncomingEdges) yield return edge;
                foreach (TraceEdge edge in info.OutgoingEdges) yield return edge;
                foreach (TraceComponentConnection connection in info.IncomingConnections) yield return connection;
                foreach (TraceComponentConnection connection in info.OutgoingConnections) yield return connection;
            }
        }

        /// <summary>
        /// The sum of all four lists, matching the number of items GetEdgesAndConnections yields.
        /// </summary>
        public int GetEdgesAndConnectionsCount(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
                return info.IncomingEdges.Length + info.OutgoingEdges.Length + info.IncomingConnections.Length + info.OutgoingConnections.Length;

            return 0;
        }

        public bool HasEdgesOrConnections(TraceNode node)
        {
            if (m_nodeInformation.TryGetValue(node, out NodeInformation info))
            {
                if (info.IncomingConnections.Length > 0)
                    return true;
                if (info.OutgoingConnections.Length > 0)
                    return true;
                if (info.IncomingEdges.Length > 0)
                    return true;
                if (info.OutgoingEdges.Length > 0)
                    return true;
            }

            return false;
        }

        #endregion WHOLE

        /// <summary>
        /// Only the component's id and the Components array change here. Nodes already inside the
        /// passed component are not entered into the index; AddNodes is the method that indexes
        /// nodes.
        /// </summary>
        public void AddComponent(TraceComponent component)
        {
            component.Id = GetNextId(component.Id);

            // Make sure to minimize normalizations and the emission of updated objects
            Trace.Components = ArrayUtils.Add(Trace.Components, new TraceComponent[] { component });
        }

        /// <summary>
        /// Throws before any change if the component is not in this trace. Each node gets an id, is
        /// reset to BranchLevel 0, BranchDepth 0 and NodeType.Root, since it has no edges yet, and
        /// is indexed with an empty NodeInformation tied to the component.
        /// </summary>
        public void AddNodes(TraceComponent component, params TraceNode[] nodes)
        {
            if (!Trace.Components.Contains(component))
                throw new ArgumentException($"Component ({component}) is not part of this trace.");

            foreach (TraceNode node in nodes)
            {
                node.Id = GetNextId(node.Id);
                node.BranchLevel = 0;
                node.BranchDepth = 0;
                node.Type = NodeType.Root;

                NodeInformation info = new NodeInformation(component);
                m_nodeInformation[node] = info;
            }

            // Make sure to minimize normalizations and the emission of updated objects
            component.Nodes = ArrayUtils.Add(component.Nodes, nodes);
        }

        /// <summary>
        /// A null or empty array is a no-op. Connections are rejected, because they belong in
        /// Trace.ComponentConnections rather than in a component's Edges.
        /// </summary>
        public void AddEdges(params TraceEdge[] edges)
        {
            if (edges == null || edges.Length == 0)
                return;

            // Connections cannot be handled here, see method "AddConnections()"
            if (edges.Any(edge => edge is TraceComponentConnection))
                throw new ArgumentException("Only edges are supported.");

            // Groups edges by the component of their start node. For a start node that is not
            // indexed, GetComponent yields null here, and the loop below then throws for it.
            TraceComponent[] components = edges.Select(edge => GetComponent(edge.StartNode)).Distinct().ToArray();
            bool hasMultipleComponents = components.Length > 1;

            // Validation happens edge by edge inside this loop. If a later edge fails its check,
            // the earlier edges in the batch have already received ids, been indexed and, in the
            // multi-component case, been appended to their component.
            foreach (TraceEdge edge in edges)
            {
                if (!m_nodeInformation.TryGetValue(edge.StartNode, out NodeInformation startInformation))
                    throw new ArgumentException($"Node ({edge.StartNode}) is not part of this trace.");
                if (!m_nodeInformation.TryGetValue(edge.EndNode, out NodeInformation endInformation))
                    throw new ArgumentException($"Node ({edge.EndNode}) is not part of this trace.");

                edge.Id = GetNextId(edge.Id);

                // Only relevant if edges span multiple components (not ideal for performance, but otherwise there
                // would be a mess and duplicates, as edges are lazy initialized).
                if (hasMultipleComponents)
                    startInformation.Component.Edges = ArrayUtils.Add(startInformation.Component.Edges, new TraceEdge[] { edge });

                startInformation.AddOutgoing(edge);
                endInformation.AddIncoming(edge);
            }

            // Single-component case: the whole batch is appended in one step. Example: three edges
            // all starting in component A produce one Add of three edges, while edges starting in
            // A and B are each appended one at a time inside the loop.
            if (!hasMultipleComponents)
                components[0].Edges = ArrayUtils.Add(components[0].Edges, edges);

            // Both endpoints of every edge are passed, so a node shared by several edges appears
            // more than once in the sequence.
            TraceStructureAnalyzer.UpdateStructuralInformation(this, edges.Select(edge => edge.StartNode).Concat
                (edges.Select(edge => edge.EndNode)));
        }

        /// <summary>
        /// Unlike AddEdges, there is no per-component grouping, because connections are stored on
        /// the trace itself. Endpoints are checked edge by edge, so a failing connection leaves the
        /// earlier ones indexed, but not yet in Trace.ComponentConnections.
        /// </summary>
        public void AddConnections(params TraceComponentConnection[] connections)
        {
            if (connections == null || connections.Length == 0)
                return;

            foreach (TraceComponentConnection connection in connections)
            {
                if (!m_nodeInformation.TryGetValue(connection.StartNode, out NodeInformation startInformation))
                    throw new ArgumentException($"Node ({connection.StartNode}) is not part of this trace.");
                if (!m_nodeInformation.TryGetValue(connection.EndNode, out NodeInformation endInformation))
                    throw new ArgumentException($"Node ({connection.EndNode}) is not part of this trace.");

                connection.Id = GetNextId(connection.Id);

                startInformation.AddOutgoing(connection);
                endInformation.AddIncoming(connection);
            }

            // The trace array is extended only after every connection has passed its checks and
            // been indexed.
            Trace.ComponentConnections = ArrayUtils.Add(Trace.ComponentConnections, connections);

            TraceStructureAnalyzer.UpdateStructuralInformation(this, connections.Select(edge => edge.StartNode).Concat
                (connections.Select(edge => edge.EndNode)));
        }

        /// <summary>
        /// Inserts points into the edge's polyline. A negative index extends the edge before its
        /// start node, and an index above the supporting-point count extends it beyond its end
        /// node. Any other index inserts before that position. A null or empty points array is a
        /// no-op. No structural update is triggered.
        /// </summary>
        public void AddSupportingPoints(TraceEdge edge, int index, params TracePoint[] points)
        {
            if (points == null || points.Length == 0)
                return;

            if (!m_nodeInformation.ContainsKey(edge.StartNode))
                throw new ArgumentException($"Node ({edge.StartNode}) is not part of this trace.");

            if (!m_nodeInformation.ContainsKey(edge.EndNode))
                throw new ArgumentException($"Node ({edge.EndNode}) is not part of this trace.");

            if (index < 0)
            {
                // Example: supporting points [S1,S2], start position P and points [A,B] give a
                // start position of A and supporting points [B,P,S1,S2], so the old start becomes
                // an interior point.
                edge.SupportingPoints = points.Skip(1).Concat(new TracePoint[] { edge.StartNode.Position }).Concat(edge.SupportingPoints).ToArray();
                edge.StartNode.Position = points.First();
            }
            else if (index > edge.SupportingPoints.Length)
            {
                // Example: supporting points [S1,S2], end position E and points [A,B] give
                // supporting points [S1,S2,E,A] and an end position of B.
                edge.SupportingPoints = edge.SupportingPoints.Concat(new TracePoint[] { edge.EndNode.Position }.Concat(points.Take(points.Length - 1))).ToArray();
                edge.EndNode.Position = points.Last();
            }
            else
            {
                // Example: index 1 with [A] turns [S1,S2] into [S1,A,S2]. An index equal to the
                // count appends before the end node without moving it.
                edge.SupportingPoints = edge.SupportingPoints.Take(index).Concat(points).Concat(edge.SupportingPoints.Skip(index)).ToArray();
            }
        }

        /// <summary>
        /// Only a component in this trace with no nodes and no edges can be removed, so callers
        /// must first empty it with RemoveNodes and RemoveEdges or move its contents with
        /// MoveToComponent.
        /// </summary>
        public void RemoveComponent(TraceComponent component)
        {
            if (!Trace.Components.Contains(component))
                throw new ArgumentException($"Component ({component}) is not part of this trace.");

            if (component.Nodes.Length != 0 || component.Edges.Length != 0)
                throw new ArgumentException($"Component ({component}) is not empty.");

            Trace.Components = ArrayUtils.Remove(Trace.Components, new TraceComponent[] { component });
        }

        /// <summary>
        /// Each node must be indexed and have no edges or connections left. Checking and removing
        /// from the index are interleaved, so a failing node leaves the earlier ones already
        /// removed from the index while component.Nodes is still unchanged.
        /// </summary>
        public void RemoveNodes(TraceComponent component, params TraceNode[] nodes)
        {
            foreach (TraceNode node in nodes)
            {
                if (!m_nodeInformation.TryGetValue(node, out NodeInformation info))
                    throw new ArgumentException($"Node ({node}) is not part of this trace.");

                if (info.IncomingConnections.Length > 0 || info.IncomingEdges.Length > 0 || info.OutgoingConnections.Length > 0 || info.OutgoingEdges.Length > 0)
                    throw new ArgumentException($"Node ({node}) still has connections.");

                m_nodeInformation.Remove(node);
            }

            component.Nodes = ArrayUtils.Remove(component.Nodes, nodes);
        }

        /// <summary>
        /// Mirrors AddEdges: a null or empty array is a no-op, connections are rejected, and edges
        /// are grouped by the component of their start node.
        /// </summary>
        public void RemoveEdges(params TraceEdge[] edges)
        {
            if (edges == null || edges.Length == 0)
                return;

            // Connections cannot be handled here, see method "RemoveConnections()"
            if (edges.Any(edge => edge is TraceComponentConnection))
                throw new ArgumentException("Only edges are supported.");

            TraceComponent[] components = edges.Select(edge => GetComponent(edge.StartNode)).Distinct().ToArray();
            bool hasMultipleComponents = components.Length > 1;

            // As in AddEdges, checks run edge by edge, so a failing edge leaves the earlier ones
            // already detached.
            foreach (TraceEdge edge in edges)
            {
                if (!m_nodeInformation.TryGetValue(edge.StartNode, out NodeInformation startInformation))
                    throw new ArgumentException($"Node ({edge.StartNode}) is not part of this trace.");
                if (!m_nodeInformation.TryGetValue(edge.EndNode, out NodeInformation endInformation))
                    throw new ArgumentException($"Node ({edge.EndNode}) is not part of this trace.");

                // Only relevant if edges span multiple components (not ideal for performance, but otherwise there
                // would be a mess and duplicates, as edges are lazy initialized).
                if (hasMultipleComponents)
                    startInformation.Component.Edges = ArrayUtils.Remove(startInformation.Component.Edges, new TraceEdge[] { edge });

                startInformation.RemoveOutgoing(edge);
                endInformation.RemoveIncoming(edge);
            }

            // Single-component case: the whole batch is removed from that component's Edges in one
            // step.
            if (!hasMultipleComponents)
                components[0].Edges = ArrayUtils.Remove(components[0].Edges, edges);

            TraceStructureAnalyzer.UpdateStructuralInformation(this, edges.Select(edge => edge.StartNode).Concat
                (edges.Select(edge => edge.EndNode)));
        }

        /// <summary>
        /// Connections are detached from both endpoint nodes first, then removed from the trace
        /// array, and the endpoint nodes are passed to the structural update.
        /// </summary>
        public void RemoveConnections(params TraceComponentConnection[] connections)
        {
            if (connections == null || connections.Length == 0)
                return;

            foreach (TraceComponentConnection connection in connections)
            {
                if (!m_nodeInformation.TryGetValue(connection.StartNode, out NodeInformation startInformation))
                    throw new ArgumentException($"Node ({connection.StartNode}) is not part of this trace.");
                if (!m_nodeInformation.TryGetValue(connection.EndNode, out NodeInformation endInformation))
                    throw new ArgumentException($"Node ({connection.EndNode}) is not part of this trace.");

                startInformation.RemoveOutgoing(connection);
                endInformation.RemoveIncoming(connection);
            }

            Trace.ComponentConnections = ArrayUtils.Remove(Trace.ComponentConnections, connections);

            TraceStructureAnalyzer.UpdateStructuralInformation(this, connections.Select(edge => edge.StartNode).Concat
                (connections.Select(edge => edge.EndNode)));
        }

        /// <summary>
        /// Removes the inclusive range startIndex..endIndex. A negative startIndex also consumes
        /// the start node's position, and an endIndex at or above the supporting-point count also
        /// consumes the end node's position. In both cases a remaining supporting point takes the
        /// node's place. No structural update is triggered.
        /// </summary>
        public void RemoveSupportingPoints(TraceEdge edge, int startIndex, int endIndex)
        {
            if (endIndex < startIndex)
                throw new ArgumentOutOfRangeException("The endIndex cannot be smaller than startIndex.");

            if (!m_nodeInformation.ContainsKey(edge.StartNode))
                throw new ArgumentException($"Node ({edge.StartNode}) is not part of this trace.");

            if (!m_nodeInformation.ContainsKey(edge.EndNode))
                throw new ArgumentException($"Node ({edge.EndNode}) is not part of this trace.");

            // These checks guarantee that a supporting point survives to become the new start or
            // end position. With a negative start, endIndex must stay below count-1 so that
            // SupportingPoints[endIndex+1] exists. When the range reaches the end, startIndex 0
            // would leave no point at startIndex-1.
            if (startIndex < 0)
            {
                if (endIndex >= edge.SupportingPoints.Length)
                    throw new ArgumentOutOfRangeException("Cannot remove all supporting points.");

                if (endIndex == edge.SupportingPoints.Length - 1)
                    throw new ArgumentOutOfRangeException("Cannot remove all but one supporting points.");
            }
            else
            {
                if (startIndex == 0 && endIndex >= edge.SupportingPoints.Length)
                    throw new ArgumentOutOfRangeException("Cannot remove all but one supporting points.");
            }

            if (startIndex < 0)
            {
                // Example: [S0,S1,S2] with startIndex -1 and endIndex 0 makes S1 the start
                // position and leaves [S2].
                edge.StartNode.Position = edge.SupportingPoints[endIndex + 1];
                edge.SupportingPoints = edge.SupportingPoints.Skip(endIndex + 2).ToArray();
            }
            else if (endIndex >= edge.SupportingPoints.Length)
            {
                // Example: [S0,S1,S2] with startIndex 2 and endIndex 3 makes S1 the end position
                // and leaves [S0].
                edge.EndNode.Position = edge.SupportingPoints[startIndex - 1];
                edge.SupportingPoints = edge.SupportingPoints.Take(startIndex - 1).ToArray();
            }
            else
            {
                // Example: [S0,S1,S2] with startIndex 1 and endIndex 1 leaves [S0,S2].
                edge.SupportingPoints = edge.SupportingPoints.Take(startIndex).Concat(edge.SupportingPoints.Skip(endIndex + 1)).ToArray();
            }
        }

        /// <summary>
        /// Moves nodes and edges between components, updating both component arrays, each moved
        /// node's indexed component and the component ends of its connections. With
        /// skipSanityChecks set, the caller must guarantee the checks below, and an unindexed node
        /// throws KeyNotFoundException in the loop. No structural update is triggered.
        /// </summary>
        public void MoveToComponent(TraceComponent sourceComponent, TraceNode[] nodes, TraceEdge[] edges, TraceComponent targetComponent, bool skipSanityChecks = false)
        {
            if (!skipSanityChecks)
            {
                // Confirming all given nodes belong to the comp
                if (nodes.Any(node => GetComponent(node) != sourceComponent) || edges.Any(edge => GetComponent(edge.StartNode) != sourceComponent))
                    throw new ArgumentException($"Not all nodes or edges belong to component {sourceComponent}.");

                HashSet<TraceEdge> edgeSet = new HashSet<TraceEdge>(edges);

                // Every edge touching a moved node must be in the moved set, so no edge is left
                // joining nodes in two different components.
                if (nodes.Any(node => GetEdges(node).Any(edge => !edgeSet.Contains(edge))))
                    throw new ArgumentException($"Not all connected edges are moved.");

                // Rejects any connection that links a moved node to the target component.
                if (nodes.Any(node => GetOutgoingConnections(node).Any(conn => conn.EndComponent == targetComponent) || GetIncomingConnections(node).Any(conn => conn.StartComponent == targetComponent)))
                    throw new ArgumentException($"There are still connections between source component {sourceComponent} and target component {targetComponent}.");
            }

            sourceComponent.Nodes = ArrayUtils.Remove(sourceComponent.Nodes, nodes);
            sourceComponent.Edges = ArrayUtils.Remove(sourceComponent.Edges, edges);

            targetComponent.Nodes = ArrayUtils.Add(targetComponent.Nodes, nodes);
            targetComponent.Edges = ArrayUtils.Add(targetComponent.Edges, edges);

            foreach (TraceNode node in nodes)
            {
                NodeInformation info = m_nodeInformation[node];
                info.Component = targetComponent;

                // The node's connections now start or end in the target component, so their
                // component references are rewritten to match the index.
                foreach (TraceComponentConnection outgoing in info.OutgoingConnections) outgoing.StartComponent = targetComponent;
                foreach (TraceComponentConnection incoming in info.IncomingConnections) incoming.EndComponent = targetComponent;
            }
        }

        /// <summary>
        /// Assigns levels[i] to nodes[i] for each entry in levels, so nodes must hold at least that
        /// many entries. Any extra nodes keep their level but are still passed to the structural
        /// update.
        /// </summary>
        public void SetLevels(TraceNode[] nodes, int[] levels)
        {
            for (int i = 0; i < levels.Length; i++)
                nodes[i].BranchLevel = levels[i];

            TraceStructureAnalyzer.UpdateStructuralInformation(this, nodes);
        }
    }
}

/*
 * Moves part of a trace, given as a subset of components, into a target component of the same
 * trace by building a copy of it at construction and swapping the copy for the original on Redo.
 * Clone creates fresh nodes and edges for the subset and records each original-to-copy pair in
 * PartMapping. It turns every edge or connection that crosses the subset border into a connection
 * to or from the target component, optionally splitting it at its outermost supporting point. Redo
 * removes the source subset from the location provider and the trace and adds the copy. Undo
 * reverses this, and each direction then reapplies the branch levels captured in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.edit.intern;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// action to move a connected component/subset from one target to another. The connected component holds a target componenet.
    /// To move a connected component:
    /// 1. create a deep copy of it
    ///     1.1. create new nodes and edges of all sub components
    ///         !!  split connections at the border if needed (only if the corresponding option is true)
    ///     1.2. create new connections of the sub components
    ///     1.3. create a new component
    ///     1.4. create new connections between the new target component and the cloned neighbor nodes
    /// 2. remove old component with component connections during redo and add new one
    /// 3. remove new component with component connections and add old connected component during undo
    /// </summary>
    internal class MoveConnectedComponentAction : IObjectEditAction
    {
        /// <summary>
        /// Maps each original node, copied edge and rewired connection to the object that replaces
        /// it. Edges split at the border get no entry.
        /// </summary>
        public Dictionary<TraceBase, TraceBase> PartMapping { get; private set; }
        private TraceEditSupport m_trace;
        private TraceSubset m_sourceComponent;
        /// <summary>
        /// The copy built by Clone: the target component's subset holding all cloned nodes, plus
        /// subsets of original components that receive split-off nodes and edges, and the new
        /// connections.
        /// </summary>
        private TraceSubset m_targetComponent;

        /// <summary>
        /// Branch levels are read after Clone. Cloned nodes copy BranchLevel, so they start out
        /// with the same values as their source nodes.
        /// </summary>
        private TraceNode[] m_sourceLevelNodes;
        private int[] m_sourceLevels;

        private TraceNode[] m_targetLevelNodes;
        private int[] m_targetLevels;

        public MoveConnectedComponentAction(TraceEditSupport trace, TraceSubset connectedComponent, TraceComponent targetComponent, bool splitConnections)
        {
            m_trace = trace;
            m_sourceComponent = connectedComponent;
            Clone(connectedComponent, targetComponent, splitConnections);

            m_sourceLevelNodes = m_sourceComponent.Components.SelectMany(comp => comp.Nodes).ToArray();
            m_sourceLevels = m_sourceLevelNodes.Select(node => node.BranchLevel).ToArray();

            m_targetLevelNodes = m_targetComponent.Components.SelectMany(comp => comp.Nodes).ToArray();
            m_targetLevels = m_targetLevelNodes.Select(node => node.BranchLevel).ToArray();
        }

        private void Clone(TraceSubset subset, TraceComponent targetComponent, bool splitConnections)
        {
            PartMapping = new Dictionary<TraceBase, TraceBase>();

            var nComponents = new List<TraceComponentSubset>();
            var nNodes = new List<TraceNode>();
            var nEdges = new List<TraceEdge>();
            var nConnections = new List<TraceComponentConnection>();

            // PartMapping grows across iterations, so an edge can only be matched against nodes
            // cloned in this component or an earlier one.
            foreach (var comp in subset.Components)
            {
                // original component to build new clone on
                var oComponent = comp.Component;

                // cloned nodes belong to the target component
                nNodes.AddRange(comp.Nodes.Select(node =>
                {
                    // Every node of the subset is cloned with id -1 and later placed into the
                    // target component, whatever component it came from.
                    var nn = new TraceNode(-1, node.Position, node.Type, node.Color, node.ReferenceObjectId);
                    nn.BranchDepth = node.BranchDepth;
                    nn.BranchLevel = node.BranchLevel;
                    // add to general mapping
                    PartMapping[node] = nn;
                    return nn;
                }));
                // new nodes and edges remaining in the original component after splitting connections
                var nLocalNodes = new List<TraceNode>();
                // Split-off nodes and edges stay in the original component oComponent and are
                // collected in a separate subset for it.
                var nLocalIntEdges = new List<TraceEdge>();
                // metric edges
                foreach (var edge in comp.Edges)
                {
                    // check if start node or end node need to be cloned, to provide correct values for constructors
                    if (PartMapping.TryGetValue(edge.StartNode, out var nStartNodeO))
                    {
                        // Both ends were cloned, so the edge lies inside the subset and becomes a
                        // plain edge between the two clones.
                        if (PartMapping.TryGetValue(edge.EndNode, out var nEndNodeO))
                        {
                            var nEdge = new TraceEdge(-1, nStartNodeO as TraceNode, nEndNodeO as TraceNode, edge.Directed, edge.SupportingPoints.Clone() as TracePoint[], ((TraceBase)edge).Color, edge.ReferenceObjectId);
                            PartMapping[edge] = nEdge;
                            nEdges.Add(nEdge);
                        }
                        else
                        {
                            // Start is inside and end is outside. With splitting on and at least
                            // one supporting point, take an edge S→E with [p1, p2, p3]. It gives a
                            // new path node N at p1, a connection without points from the clone of
                            // S in the target component to N in the original component, and a
                            // local edge N→E with [p2, p3].
                            if (splitConnections && edge.SupportingPoints.Length > 0)
                            {
                                // split on first supporting point and create a clone with still complete end edge                                    
                                var nNode = new TraceNode(-1, edge.SupportingPoints[0], NodeType.Path, edge.Color, 0);

                                var nConn = new TraceComponentConnection(-1, targetComponent, nStartNodeO as TraceNode, oComponent, nNode, edge.Directed, new TracePoint[] { }, edge.Color, 0);
                                nConnections.Add(nConn);

                                nLocalNodes.Add(nNode);
                                var nEdge = new TraceEdge(-1, nNode, edge.EndNode, edge.Directed, edge.SupportingPoints.Skip(1).ToArray(), edge.Color, edge.ReferenceObjectId);
                                nLocalIntEdges.Add(nEdge);
                            }
                            else
                            {
                                // Without a split, the whole edge becomes one connection from the
                                // target component's clone of S to the untouched end node, keeping
                                // all supporting points.
                                var newConn = new TraceComponentConnection(-1, targetComponent, nStartNodeO as TraceNode, oComponent, edge.EndNode, edge.Directed, edge.SupportingPoints.Clone() as TracePoint[], edge.Color, edge.ReferenceObjectId);
                                PartMapping[edge] = newConn;
                                // add to new connections
                                nConnections.Add(newConn);
                            }

                        }
                    }
                    else
                    {
                        // Start is outside and end is inside. An edge with neither end cloned
                        // produces nothing here.
                        if (PartMapping.TryGetValue(edge.EndNode, out var nEndNodeO))
                        {
                            if (splitConnections && edge.SupportingPoints.Length > 0)
                            {
                                // split on last supporting point and create a clone with still complete start edge                                    
                                var nNode = new TraceNode(-1, edge.SupportingPoints.Last(), NodeType.Path, edge.Color, 0);

                                // Mirrors the start case at the last point: for S→E with [p1, p2,
                                // p3], N sits at p3, the local edge S→N keeps [p1, p2] and the
                                // connection runs from N to the clone of E.
                                var nEdge = new TraceEdge(-1, edge.StartNode, nNode, edge.Directed, edge.SupportingPoints.Take(edge.SupportingPoints.Length - 1).ToArray(), edge.Color, 0);

                                var nConn = new TraceComponentConnection(-1, oComponent, nNode, targetComponent, nEndNodeO as TraceNode, edge.Directed, new TracePoint[] { }, edge.Color, edge.ReferenceObjectId);

                                nLocalNodes.Add(nNode);
                                nLocalIntEdges.Add(nEdge);
                                nConnections.Add(nConn);
                            }
                            else
                            {
                                var newConn = new TraceComponentConnection(-1, oComponent, edge.StartNode, targetComponent, nEndNodeO as TraceNode, edge.Directed, edge.SupportingPoints.Clone() as TracePoint[], edge.Color, edge.ReferenceObjectId);
                                PartMapping[edge] = newConn;
                                // add to new connections
                                nConnections.Add(newConn);
                            }
                        }
                    }
                }
                // An original component gets a subset only when splitting actually left a node or
                // edge in it.
                if (nLocalNodes.Any() || nLocalIntEdges.Any())
                {
                    nComponents.Add(new TraceComponentSubset(oComponent, nLocalNodes.ToArray(), nLocalIntEdges.ToArray()));
                }
            }

            // component connections
            foreach (var oConn in subset.ComponentConnections)
            {
                // Existing component connections of the subset are rewired according to which ends
                // were cloned. One with neither end cloned is left out of the copy.
                if (PartMapping.TryGetValue(oConn.StartNode, out var nStartNodeO))
                {
                    // The far end already belongs to the target component, so once the start moves
                    // there too, the connection becomes a plain edge inside it.
                    if (oConn.EndComponent == targetComponent)
                    {
                        var nEdge = new TraceEdge(-1, nStartNodeO as TraceNode, oConn.EndNode, oConn.Directed, oConn.SupportingPoints.Clone() as TracePoint[], oConn.Color, oConn.ReferenceObjectId);
                        PartMapping[oConn] = nEdge;
                        nEdges.Add(nEdge);
                    }
                    else if (PartMapping.TryGetValue(oConn.EndNode, out var nEndNodeO))
                    {
                        // Both ends were cloned into the target component, so a plain edge between
                        // the clones replaces the connection.
                        var nEdge = new TraceEdge(-1, nStartNodeO as TraceNode, nEndNodeO as TraceNode, oConn.Directed, oConn.SupportingPoints.Clone() as TracePoint[], oConn.Color, oConn.ReferenceObjectId);
                        PartMapping[oConn] = nEdge;
                        nEdges.Add(nEdge);
                    }
                    else
                    {
                        // Only the start moved, so a connection is kept, but with the target
                        // component as its start component.
                        var newConn = new TraceComponentConnection(-1, targetComponent, nStartNodeO as TraceNode, oConn.EndComponent, oConn.EndNode, oConn.Directed, oConn.SupportingPoints.Clone() as TracePoint[], oConn.Color, oConn.ReferenceObjectId);
                        PartMapping[oConn] = newConn;
                        // add to new connections
                        nConnections.Add(newConn);
                    }
                }
                else
                {
                    if (PartMapping.TryGetValue(oConn.EndNode, out var nEndNodeO))
                    {
                        // Mirrored for the end node: a start already in the target component
                        // yields a plain edge, otherwise a connection into the target component.
                        if (oConn.StartComponent == targetComponent)
                        {
                            var nEdge = new TraceEdge(-1, oConn.StartNode, nEndNodeO as TraceNode, oConn.Directed, oConn.SupportingPoints.Clone() as TracePoint[], oConn.Color, oConn.ReferenceObjectId);
                            PartMapping[oConn] = nEdge;
                            nEdges.Add(nEdge);
                        }
                        else
                        {
                            var newConn = new TraceComponentConnection(-1, oConn.StartComponent, oConn.StartNode, targetComponent, nEndNodeO as TraceNode, oConn.Directed, oConn.SupportingPoints.Clone() as TracePoint[], oConn.Color, oConn.ReferenceObjectId);
                            PartMapping[oConn] = newConn;
                            // add to new connections
                            nConnections.Add(newConn);
                        }
                    }
                }
            }

            // add last component                
            nComponents.Add(new TraceComponentSubset(targetComponent, nNodes.ToArray(), nEdges.ToArray()));

            // The target component's subset is added last, after any subsets of original
            // components that carry split pieces.
            m_targetComponent = new TraceSubset(nComponents.ToArray(), nConnections.ToArray());
        }

        /// <summary>
        /// Location entries go first, so the provider no longer refers to objects being taken out.
        /// Connections are removed before the edges and nodes they join.
        /// </summary>
        public ObjectEditStateChange Redo()
        {
            // remove associations of component in source trace
            m_trace.LocationProvider.Remove(m_trace, m_sourceComponent.ComponentConnections);
            foreach (var subSet in m_sourceComponent.Components)
            {
                m_trace.LocationProvider.Remove(m_trace, subSet.Edges);
                m_trace.LocationProvider.Remove(m_trace, subSet.Nodes);
            }

            // remove component in source trace
            m_trace.Trace.RemoveConnections(m_sourceComponent.ComponentConnections);
            foreach (var subSet in m_sourceComponent.Components)
            {
                m_trace.Trace.RemoveEdges(subSet.Edges);
                m_trace.Trace.RemoveNodes(subSet.Component, subSet.Nodes);
                // A subset marked Complete takes its whole component with it, so the component
                // itself is removed once its nodes are gone.
                if (subSet.Complete)
                {
                    m_trace.Trace.RemoveComponent(subSet.Component);
                }
            }

            // add component to target trace
            foreach (var subSet in m_targetComponent.Components)
            {
                // Nodes are added before edges and connections, so the nodes an edge joins are in
                // place before the edge is added.
                m_trace.Trace.AddNodes(subSet.Component, subSet.Nodes);
                m_trace.Trace.AddEdges(subSet.Edges);
            }
            m_trace.Trace.AddConnections(m_targetComponent.ComponentConnections);
            // update levels
            m_trace.Trace.SetLevels(m_targetLevelNodes, m_targetLevels);
            // add associations
            foreach (var subSet in m_targetComponent.Components)
            {
                m_trace.LocationProvider.Add(m_trace, subSet.Nodes);
                m_trace.LocationProvider.Add(m_trace, subSet.Edges);
            }
            m_trace.LocationProvider.Add(m_trace, m_targetComponent.ComponentConnections);

            return new ObjectEditStateChange(m_trace);
        }

        /// <summary>
        /// Undo is Redo in reverse. The target component itself stays in the trace, just as Redo
        /// never added it.
        /// </summary>
        public ObjectEditStateChange Undo()
        {
            // remove associations of component in target trace
            m_trace.LocationProvider.Remove(m_trace, m_targetComponent.ComponentConnections);
            foreach (var subSet in m_targetComponent.Components)
            {
                m_trace.LocationProvider.Remove(m_trace, subSet.Edges);
                m_trace.LocationProvider.Remove(m_trace, subSet.Nodes);
            }

            // remove component in target trace
            m_trace.Trace.RemoveConnections(m_targetComponent.ComponentConnections);
            foreach (var subSet in m_targetComponent.Components)
            {
                m_trace.Trace.RemoveEdges(subSet.Edges);
                m_trace.Trace.RemoveNodes(subSet.Component, subSet.Nodes);
            }

            // add component to source trace
            foreach (var subSet in m_sourceComponent.Components)
            {
                // Complete components are re-created before their nodes are added back into them.
                if (subSet.Complete)
                {
                    m_trace.Trace.AddComponent(subSet.Component);
                }
                m_trace.Trace.AddNodes(subSet.Component, subSet.Nodes);
                m_trace.Trace.AddEdges(subSet.Edges);
            }
            m_trace.Trace.AddConnections(m_sourceComponent.ComponentConnections);
            // update levels
            m_trace.Trace.SetLevels(m_sourceLevelNodes, m_sourceLevels);
            // add associations
            foreach (var subSet in m_sourceComponent.Components)
            {
                m_trace.LocationProvider.Add(m_trace, subSet.Nodes);
                m_trace.LocationProvider.Add(m_trace, subSet.Edges);
            }
            m_trace.LocationProvider.Add(m_trace, m_sourceComponent.ComponentConnections);

            return new ObjectEditStateChange(m_trace);
        }

    }
}

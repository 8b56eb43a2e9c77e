/*
 * Splits a trace edge at one of its supporting points into two edges joined by a new intermediate
 * node, as an undoable edit, and exposes the new parts through SplitResult. The constructor builds
 * the node and both halves and saves the levels of the start node's children. Redo removes the old
 * edge and adds the node and halves; Undo does the reverse. Both remove parts from the location
 * provider before editing the trace and add them only after SetLevels has run.
 */
using calnera.objectstore.edit.intern;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// Plain holder for the node and the two edges a split produces.
    /// </summary>
    public class SplitResult
    {
        public TraceNode Node;
        public TraceEdge Edge1;
        public TraceEdge Edge2;
    }

    class SplitTraceEdgeAction : IObjectEditAction
    {
        TraceEditSupport m_trace;
        TraceComponent m_component;
        TraceEdge m_edge;
        TraceNode[] m_oldLevelNodes;
        int[] m_oldLevels;
        TraceNode[] m_newLevelNodes;
        int[] m_newLevels;

        public TraceNode Node { get; }
        public TraceEdge Edge1 { get; }
        public TraceEdge Edge2 { get; }
        /// <summary>
        /// Builds a new SplitResult from the three properties on each access.
        /// </summary>
        public SplitResult Result => new SplitResult { Node = Node, Edge1 = Edge1, Edge2 = Edge2 };

        /// <summary>
        /// index must be a valid supporting point index. putInStartComponent matters only when the
        /// edge connects two components, and it picks which side receives the new node.
        /// </summary>
        public SplitTraceEdgeAction(TraceEditSupport trace, TraceEdge edge, int index, bool putInStartComponent)
        {
            m_trace = trace;
            m_edge = edge;
            // The node takes the position of the supporting point at index and the edge's color.
            // Example: with 5 supporting points and index 2, Edge1 keeps points 0 and 1, the node
            // sits at point 2, and Edge2 keeps points 3 and 4.
            Node = new TraceNode(-1, edge.SupportingPoints[index], NodeType.Intermediate, edge.Color, 0);
            if (edge is TraceComponentConnection)
            {
                var compEdge = edge as TraceComponentConnection;
                // The half that lies inside the chosen component becomes a plain edge, while the
                // other half still crosses components and stays a connection.
                if (putInStartComponent)
                {
                    m_component = trace.Trace.GetComponent(edge.StartNode);
                    Edge1 = new TraceEdge(-1, edge.StartNode, Node, edge.Directed, edge.SupportingPoints.Take(index).ToArray(), edge.Color, edge.ReferenceObjectId);
                    Edge2 = new TraceComponentConnection(-1, compEdge.StartComponent, Node, compEdge.EndComponent, edge.EndNode, edge.Directed, edge.SupportingPoints.Skip(index + 1).ToArray().ToArray(), edge.Color);
                }
                else
                {
                    m_component = trace.Trace.GetComponent(edge.EndNode);
                    Edge1 = new TraceComponentConnection(-1, compEdge.StartComponent, edge.StartNode, compEdge.EndComponent, Node, edge.Directed, edge.SupportingPoints.Take(index).ToArray(), edge.Color, edge.ReferenceObjectId);
                    Edge2 = new TraceEdge(-1, Node, edge.EndNode, edge.Directed, edge.SupportingPoints.Skip(index + 1).ToArray(), edge.Color);
                }
            }
            else
            {
                m_component = trace.Trace.GetComponent(edge.StartNode);
                Edge1 = new TraceEdge(-1, edge.StartNode, Node, edge.Directed, edge.SupportingPoints.Take(index).ToArray(), edge.Color, edge.ReferenceObjectId);
                Edge2 = new TraceEdge(-1, Node, edge.EndNode, edge.Directed, edge.SupportingPoints.Skip(index + 1).ToArray(), edge.Color);
            }

            var oldLevels = new Dictionary<TraceNode, int>();
            foreach (var e in trace.Trace.GetOutgoing(edge.StartNode))
            {
                oldLevels[e.EndNode] = e.EndNode.BranchLevel;
            }
            m_oldLevelNodes = oldLevels.Keys.ToArray();
            m_oldLevels = m_oldLevelNodes.Select(node => oldLevels[node]).ToArray();

            // The new node takes the old end node's place among the start node's children, so it
            // inherits that end node's level; the old end node keeps its saved level.
            oldLevels[Node] = edge.EndNode.BranchLevel;
            m_newLevelNodes = oldLevels.Keys.ToArray();
            m_newLevels = m_newLevelNodes.Select(node => oldLevels[node]).ToArray();
        }

        public ObjectEditStateChange Redo()
        {
            m_trace.LocationProvider.Remove(m_trace, m_edge);

            if (m_edge is TraceComponentConnection connection)
            {
                m_trace.Trace.RemoveConnections(connection);
            }
            else
            {
                m_trace.Trace.RemoveEdges(m_edge);
            }
            // The node is added to its component before the halves that attach to it; Undo removes
            // the halves first and then the node.
            m_trace.Trace.AddNodes(m_component, Node);
            if (Edge1 is TraceComponentConnection compEdge1)
            {
                m_trace.Trace.AddConnections(compEdge1);
            }
            else
            {
                m_trace.Trace.AddEdges(Edge1);
            }
            if (Edge2 is TraceComponentConnection compEdge2)
            {
                m_trace.Trace.AddConnections(compEdge2);
            }
            else
            {
                m_trace.Trace.AddEdges(Edge2);
            }
            m_trace.Trace.SetLevels(m_newLevelNodes, m_newLevels);

            m_trace.LocationProvider.Add(m_trace, Node);
            m_trace.LocationProvider.Add(m_trace, Edge1, Edge2);

            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }

        public ObjectEditStateChange Undo()
        {
            m_trace.LocationProvider.Remove(m_trace, Edge1, Edge2);
            m_trace.LocationProvider.Remove(m_trace, Node);

            if (Edge1 is TraceComponentConnection compEdge1)
            {
                m_trace.Trace.RemoveConnections(compEdge1);
            }
            else
            {
                m_trace.Trace.RemoveEdges(Edge1);
            }
            if (Edge2 is TraceComponentConnection compEdge2)
            {
                m_trace.Trace.RemoveConnections(compEdge2);
            }
            else
            {
                m_trace.Trace.RemoveEdges(Edge2);
            }
            m_trace.Trace.RemoveNodes(m_component, Node);
            if (m_edge is TraceComponentConnection comp)
            {
                m_trace.Trace.AddConnections(comp);
            }
            else
            {
                m_trace.Trace.AddEdges(m_edge);
            }
            // Restores only the levels of the start node's original children, because the new node
            // is no longer in the trace.
            m_trace.Trace.SetLevels(m_oldLevelNodes, m_oldLevels);

            m_trace.LocationProvider.Add(m_trace, m_edge);

            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }
    }
}

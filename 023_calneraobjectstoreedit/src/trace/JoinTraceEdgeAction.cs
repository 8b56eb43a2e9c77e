/*
 * Merges the incoming and outgoing edge of a trace node into one edge and removes the node, as an
 * undoable edit. The constructor builds the merged edge and saves branch levels before anything
 * changes. Redo and Undo then swap the two old edges and the node against the merged edge, in both
 * the trace and its location provider. Each removes location-provider entries before editing the
 * trace, adds entries only after levels are set, and reports the trace as changed.
 */
using calnera.objectstore.edit.intern;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    class JoinTraceEdgeAction : IObjectEditAction
    {
        TraceEditSupport m_trace;
        TraceComponent m_component;
        TraceNode m_node;
        TraceEdge m_edge1;
        TraceEdge m_edge2;
        TraceNode[] m_oldLevelNodes;
        int[] m_oldLevels;
        TraceNode[] m_newLevelNodes;
        int[] m_newLevels;
        /// <summary>
        /// Merged edge built by the constructor with id -1; it takes its direction, color and
        /// reference object from the incoming edge.
        /// </summary>
        public TraceEdge Edge { get; }
        /// <summary>
        /// Position of the removed node inside Edge's supporting points. Example: an incoming edge
        /// with 2 points and an outgoing edge with 3 give 6 points, with the node's position at
        /// index 2, the same index a split at that point would use.
        /// </summary>
        public int NodeIndex { get; }

        public JoinTraceEdgeAction(TraceEditSupport trace, TraceNode node)
        {
            m_trace = trace;
            m_component = trace.Trace.GetComponent(node);
            m_node = node;
            // Only the first incoming and first outgoing edge are used; First throws if the node
            // lacks either one.
            m_edge1 = trace.Trace.GetIncoming(node).First();
            m_edge2 = trace.Trace.GetOutgoing(node).First();
            var startComponent = trace.Trace.GetComponent(m_edge1.StartNode);
            var endComponent = trace.Trace.GetComponent(m_edge2.EndNode);
            // A merged edge whose ends lie in different components has to be a component
            // connection, so its type follows from comparing the two end components.
            if (startComponent != endComponent)
            {
                Edge = new TraceComponentConnection(-1, startComponent, m_edge1.StartNode, endComponent, m_edge2.EndNode, m_edge1.Directed,
                    m_edge1.SupportingPoints.Concat(new[] { node.Position }).Concat(m_edge2.SupportingPoints).ToArray(), m_edge1.Color, m_edge1.ReferenceObjectId);
            }
            else
            {
                Edge = new TraceEdge(-1, m_edge1.StartNode, m_edge2.EndNode, m_edge1.Directed,
                    m_edge1.SupportingPoints.Concat(new[] { node.Position }).Concat(m_edge2.SupportingPoints).ToArray(), m_edge1.Color, m_edge1.ReferenceObjectId);
            }

            NodeIndex = m_edge1.SupportingPoints.Length;

            //save current branch levels
            var oldLevels = new Dictionary<TraceNode, int>();

            foreach (var edge in trace.Trace.GetOutgoing(m_edge1.StartNode))
            {
                oldLevels[edge.EndNode] = edge.EndNode.BranchLevel;
            }

            // The far end node is saved too, so Undo restores its level together with the levels
            // of the start node's children.
            oldLevels[m_edge2.EndNode] = m_edge2.EndNode.BranchLevel;

            m_oldLevelNodes = oldLevels.Keys.ToArray();
            m_oldLevels = m_oldLevelNodes.Select(c => oldLevels[c]).ToArray();

            // The removed node is left out of the levels Redo applies, because the node is no
            // longer in the trace at that point.
            oldLevels.Remove(node);

            m_newLevelNodes = oldLevels.Keys.ToArray();
            m_newLevels = m_newLevelNodes.Select(p => oldLevels[p]).ToArray();
        }

        public ObjectEditStateChange Redo()
        {
            m_trace.LocationProvider.Remove(m_trace, m_edge1, m_edge2);
            m_trace.LocationProvider.Remove(m_trace, m_node);

            if (m_edge1 is TraceComponentConnection comp1)
            {
                m_trace.Trace.RemoveConnections(comp1);
            }
            else
            {
                m_trace.Trace.RemoveEdges(m_edge1);
            }
            if (m_edge2 is TraceComponentConnection comp2)
            {
                m_trace.Trace.RemoveConnections(comp2);
            }
            else
            {
                m_trace.Trace.RemoveEdges(m_edge2);
            }
            // The node leaves its component only after both edges touching it are gone; Undo
            // reverses this order.
            m_trace.Trace.RemoveNodes(m_component, m_node);
            if (Edge is TraceComponentConnection compEdge)
            {
                m_trace.Trace.AddConnections(compEdge);
            }
            else
            {
                m_trace.Trace.AddEdges(Edge);
            }
            m_trace.Trace.SetLevels(m_newLevelNodes, m_newLevels);

            m_trace.LocationProvider.Add(m_trace, Edge);

            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }

        public ObjectEditStateChange Undo()
        {
            m_trace.LocationProvider.Remove(m_trace, Edge);

            if (Edge is TraceComponentConnection compEdge)
            {
                m_trace.Trace.RemoveConnections(compEdge);
            }
            else
            {
                m_trace.Trace.RemoveEdges(Edge);
            }
            m_trace.Trace.AddNodes(m_component, m_node);
            if (m_edge1 is TraceComponentConnection comp1)
            {
                m_trace.Trace.AddConnections(comp1);
            }
            else
            {
                m_trace.Trace.AddEdges(m_edge1);
            }
            if (m_edge2 is TraceComponentConnection comp2)
            {
                m_trace.Trace.AddConnections(comp2);
            }
            else
            {
                m_trace.Trace.AddEdges(m_edge2);
            }
            m_trace.Trace.SetLevels(m_oldLevelNodes, m_oldLevels);

            m_trace.LocationProvider.Add(m_trace, m_node);
            m_trace.LocationProvider.Add(m_trace, m_edge1, m_edge2);

            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }
    }
}

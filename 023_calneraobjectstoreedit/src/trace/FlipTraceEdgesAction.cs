/*
 * Reverses the direction of a set of trace edges by swapping each one for a new edge with start
 * and end exchanged and its supporting points in reverse order. The constructor splits the input
 * into plain edges and component connections, builds the reversed replacements once and records
 * the branch level of every node they touch. Redo takes the old objects out of the location
 * provider and the trace and puts the reversed ones in. Undo does the opposite and then writes the
 * recorded levels back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.edit.intern;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// flip direction of a segment with one or mutiple edges by replacing them with reversed edges
    /// </summary>
    internal class FlipTraceEdgesAction : IObjectEditAction
    {
        /// <summary>
        /// Input edges that are not component connections. Connections are kept apart in
        /// OldConnections because they are rebuilt through their own constructor, which also takes
        /// start and end components.
        /// </summary>
        public TraceEdge[] OldEdges { get; }
        public TraceComponentConnection[] OldConnections { get; }

        public TraceEdge[] NewEdges { get; }
        public TraceComponentConnection[] NewConnections { get; }

        private TraceEditSupport m_trace;
        /// <summary>
        /// Nodes and their branch levels as they were at construction, stored as two parallel
        /// arrays indexed alike for SetLevels.
        /// </summary>
        private TraceNode[] m_oldLevelNodes;
        private int[] m_oldLevels;

        public FlipTraceEdgesAction(TraceEditSupport trace, params TraceEdge[] edges)
        {
            m_trace = trace;
            // separate out connections
            OldEdges = edges.Where(edge => !(edge is TraceComponentConnection)).ToArray();
            OldConnections = edges.OfType<TraceComponentConnection>().ToArray();
            // Example: an edge A→B with points [p1, p2] becomes B→A with [p2, p1]. Id -1 is passed
            // for every new edge and connection.
            NewEdges = OldEdges.Select(edge => new TraceEdge(-1, edge.EndNode, edge.StartNode, edge.Directed, edge.SupportingPoints.Reverse().ToArray(), edge.Color, edge.ReferenceObjectId)).ToArray();
            NewConnections = OldConnections.Select(conn => new TraceComponentConnection(-1, conn.EndComponent, conn.EndNode, conn.StartComponent, conn.StartNode, conn.Directed, conn.SupportingPoints.Reverse().ToArray(), conn.Color, conn.ReferenceObjectId)).ToArray();

            // remember old branch levels
            var oldLevels = new Dictionary<TraceNode, int>();
            foreach (var edge in OldEdges)
            {
                // A node shared by several edges lands in the dictionary only once, so each node
                // appears once in the arrays.
                oldLevels[edge.EndNode] = edge.EndNode.BranchLevel;
                oldLevels[edge.StartNode] = edge.StartNode.BranchLevel;
            }
            foreach (var conn in OldConnections)
            {
                oldLevels[conn.EndNode] = conn.EndNode.BranchLevel;
                oldLevels[conn.StartNode] = conn.StartNode.BranchLevel;
            }
            m_oldLevelNodes = oldLevels.Keys.ToArray();
            m_oldLevels = m_oldLevelNodes.Select(node => oldLevels[node]).ToArray();
        }
        public ObjectEditStateChange Redo()
        {
            m_trace.LocationProvider.Remove(m_trace, OldEdges);
            m_trace.LocationProvider.Remove(m_trace, OldConnections);

            m_trace.Trace.RemoveEdges(OldEdges);
            m_trace.Trace.RemoveConnections(OldConnections);

            m_trace.Trace.AddConnections(NewConnections);
            m_trace.Trace.AddEdges(NewEdges);
            m_trace.LocationProvider.Add(m_trace, NewConnections);
            m_trace.LocationProvider.Add(m_trace, NewEdges);

            return new ObjectEditStateChange(m_trace);
        }

        public ObjectEditStateChange Undo()
        {
            m_trace.LocationProvider.Remove(m_trace, NewEdges);
            m_trace.LocationProvider.Remove(m_trace, NewConnections);

            m_trace.Trace.RemoveEdges(NewEdges);
            m_trace.Trace.RemoveConnections(NewConnections);

            m_trace.Trace.AddConnections(OldConnections);
            m_trace.Trace.AddEdges(OldEdges);
            // Levels are restored after the old edges are back in the trace, giving each node the
            // value read in the constructor.
            m_trace.Trace.SetLevels(m_oldLevelNodes, m_oldLevels);
            m_trace.LocationProvider.Add(m_trace, OldConnections);
            m_trace.LocationProvider.Add(m_trace, OldEdges);

            return new ObjectEditStateChange(m_trace);
        }
    }
}

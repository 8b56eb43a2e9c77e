/*
 * Undoable edit that removes several edges at once. It sorts them into plain edges and component
 * connections by runtime type, because the trace adds and removes the two kinds through separate
 * calls. Redo unregisters each from the location provider and then removes them from the trace.
 * Undo adds them back to the trace, restores the saved branch levels, and only then registers them
 * with the provider again.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    class RemoveTraceEdgeAction : intern.IObjectEditAction
    {
        private TraceEditSupport m_trace;
        private TraceEdge[] m_edges;
        private TraceComponentConnection[] m_connections;
        private TraceNode[] m_oldLevelNodes;
        private int[] m_oldLevels;

        public RemoveTraceEdgeAction(TraceEditSupport trace, params TraceEdge[] edges)
        {
            m_trace = trace;
            var plainEdgeList = new List<TraceEdge>();
            var connectionList = new List<TraceComponentConnection>();
            foreach (var edge in edges)
            {
                if (edge is TraceComponentConnection conn)
                {
                    connectionList.Add(conn);
                }
                else
                {
                    plainEdgeList.Add(edge);
                }
            }
            m_edges = plainEdgeList.ToArray();
            m_connections = connectionList.ToArray();
            var oldLevels = new System.Collections.Generic.Dictionary<TraceNode, int>();
            // Saves levels for the end nodes of every edge leaving each removed edge's start node,
            // siblings included, so Undo can reset the whole fan-out. A node reached twice keeps
            // one entry.
            foreach (var edge in edges)
            {
                foreach (var conn in m_trace.Trace.GetOutgoing(edge.StartNode))
                {
                    oldLevels[conn.EndNode] = conn.EndNode.BranchLevel;
                }
            }
            m_oldLevelNodes = oldLevels.Keys.ToArray();
            m_oldLevels = m_oldLevelNodes.Select(node => oldLevels[node]).ToArray();
        }

        #region Implementation of IObjectEditAction

        public intern.ObjectEditStateChange Redo()
        {
            foreach (var edge in m_edges)
            {
                m_trace.LocationProvider.Remove(m_trace, edge);
            }
            foreach (var conn in m_connections)
            {
                m_trace.LocationProvider.Remove(m_trace, conn);
            }
            m_trace.Trace.RemoveEdges(m_edges);
            m_trace.Trace.RemoveConnections(m_connections);
            return new intern.ObjectEditStateChange(m_trace);
        }

        public intern.ObjectEditStateChange Undo()
        {
            // Connections are re-added before plain edges, the reverse of the removal order in
            // Redo.
            m_trace.Trace.AddConnections(m_connections);
            m_trace.Trace.AddEdges(m_edges);
            m_trace.Trace.SetLevels(m_oldLevelNodes, m_oldLevels);
            foreach (var edge in m_edges)
            {
                m_trace.LocationProvider.Add(m_trace, edge);
            }
            foreach (var conn in m_connections)
            {
                m_trace.LocationProvider.Add(m_trace, conn);
            }
            return new intern.ObjectEditStateChange(m_trace);
        }

        #endregion
    }
}

/*
 * Undoable edit that deletes a whole component: its nodes, its edges, and every component
 * connection starting or ending at it. The constructor captures these along with branch levels.
 * Redo unregisters them from the location provider and then strips them from the trace down to the
 * component itself. Undo rebuilds in reverse order and restores the captured levels.
 */
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    class RemoveTraceComponentAction : intern.IObjectEditAction
    {
        private TraceEditSupport m_trace;
        private TraceComponent m_component;
        private TraceNode[] m_nodes;
        private TraceEdge[] m_edges;
        private TraceComponentConnection[] m_connections;
        private TraceNode[] m_oldLevelNodes;
        private int[] m_oldLevels;

        public RemoveTraceComponentAction(TraceEditSupport trace, TraceComponent component)
        {
            m_trace = trace;
            m_component = component;
            m_nodes = component.Nodes;
            m_edges = component.Edges;
            // Connections are not read from the component. They are found by scanning every
            // component connection in the trace for one whose start or end component is this one.
            m_connections =
                m_trace.Trace.Trace.ComponentConnections
                .Where(conn => conn.StartComponent == component || conn.EndComponent == component)
                .ToArray();
            var oldLevels = new System.Collections.Generic.Dictionary<TraceNode, int>();
            foreach (var conn in m_connections)
            {
                // Only connections leaving this component are snapshotted, so the kept levels
                // belong to nodes reached from it.
                if (conn.StartComponent == component)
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
            m_trace.LocationProvider.Remove(m_trace, m_connections);
            m_trace.LocationProvider.Remove(m_trace, m_edges);
            m_trace.LocationProvider.Remove(m_trace, m_nodes);
            m_trace.Trace.RemoveConnections(m_connections);
            m_trace.Trace.RemoveEdges(m_edges);
            m_trace.Trace.RemoveNodes(m_component, m_nodes);
            m_trace.Trace.RemoveComponent(m_component);

            return new intern.ObjectEditStateChange(m_trace);
        }

        public intern.ObjectEditStateChange Undo()
        {
            m_trace.LocationProvider.Add(m_trace, m_nodes);
            m_trace.LocationProvider.Add(m_trace, m_edges);
            m_trace.LocationProvider.Add(m_trace, m_connections);
            m_trace.Trace.AddComponent(m_component);
            m_trace.Trace.AddNodes(m_component, m_nodes);
            m_trace.Trace.AddEdges(m_edges);
            m_trace.Trace.AddConnections(m_connections);
            m_trace.Trace.SetLevels(m_oldLevelNodes, m_oldLevels);

            return new intern.ObjectEditStateChange(m_trace);
        }

        #endregion
    }
}

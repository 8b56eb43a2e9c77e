/*
 * Undoable edits that add one node to a given component, or remove a node together with every edge
 * and component connection touching it. Each Redo and Undo updates the location provider and the
 * trace with the same objects. The removal action captures everything in its constructor, so Undo
 * can rebuild the component, node, edges, connections and end-node branch levels as they were when
 * the action was created.
 */
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    class AddTraceNodeAction : intern.IObjectEditAction
    {
        private TraceEditSupport m_trace;
        private TraceComponent m_component;

        public AddTraceNodeAction(TraceEditSupport trace, TraceComponent component, TracePoint position,
            NodeType type = NodeType.NORMAL, int color = 0, StorageObject? geometry = null)
        {
            m_trace = trace;
            m_component = component;
            // The node is built once with id -1, and a null geometry becomes id 0.
            Node = new TraceNode(-1, position, type, color, geometry == null ? 0 : geometry.Id);
        }

        public intern.ObjectEditStateChange Redo()
        {
            m_trace.LocationProvider.Add(m_trace, Node);
            m_trace.Trace.AddNodes(m_component, Node);
            return new intern.ObjectEditStateChange(m_trace);
        }

        public intern.ObjectEditStateChange Undo()
        {
            m_trace.LocationProvider.Remove(m_trace, Node);
            m_trace.Trace.RemoveNodes(m_component, Node);
            return new intern.ObjectEditStateChange(m_trace);
        }

        public TraceNode Node { get; }
    }

    class RemoveTraceNodeAction : intern.IObjectEditAction
    {
        private TraceEditSupport m_trace;
        private TraceComponent m_component;
        private TraceNode m_node;
        private TraceEdge[] m_edges;
        private TraceComponentConnection[] m_connections;
        private bool m_removeComponent;
        private TraceNode[] m_oldLevelNodes;
        private int[] m_oldLevels;

        public RemoveTraceNodeAction(TraceEditSupport trace, TraceNode node)
        {
            m_trace = trace;
            m_component = trace.Trace.GetComponent(node);
            m_node = node;
            m_edges = trace.Trace.GetEdges(node).ToArray();
            m_connections = trace.Trace.GetConnections(node).ToArray();
            // When this is the component's only node, removing it also removes the component, and
            // Undo re-adds the component before the node.
            m_removeComponent = m_component.Nodes.Length == 1;
            // Snapshots the branch level of the end node of every removed edge and connection. The
            // dictionary keeps one entry per node even when several edges end at it.
            var oldLevels = new System.Collections.Generic.Dictionary<TraceNode, int>();
            foreach (var edge in m_edges)
            {
                oldLevels[edge.EndNode] = edge.EndNode.BranchLevel;
            }
            foreach (var conn in m_connections)
            {
                oldLevels[conn.EndNode] = conn.EndNode.BranchLevel;
            }
            m_oldLevelNodes = oldLevels.Keys.ToArray();
            m_oldLevels = m_oldLevelNodes.Select(c => oldLevels[c]).ToArray();
        }

        #region Implementation of IObjectEditAction

        public intern.ObjectEditStateChange Redo()
        {
            // Connections and edges go before the node they attach to, and the component goes
            // last.
            m_trace.LocationProvider.Remove(m_trace, m_connections);
            m_trace.LocationProvider.Remove(m_trace, m_edges);
            m_trace.LocationProvider.Remove(m_trace, m_node);
            m_trace.Trace.RemoveConnections(m_connections);
            m_trace.Trace.RemoveEdges(m_edges);
            m_trace.Trace.RemoveNodes(m_component, m_node);
            if (m_removeComponent)
            {
                m_trace.Trace.RemoveComponent(m_component);
            }

            return new intern.ObjectEditStateChange(m_trace);
        }

        public intern.ObjectEditStateChange Undo()
        {
            m_trace.LocationProvider.Add(m_trace, m_node);
            m_trace.LocationProvider.Add(m_trace, m_edges);
            m_trace.LocationProvider.Add(m_trace, m_connections);
            if (m_removeComponent)
            {
                m_trace.Trace.AddComponent(m_component);
            }
            m_trace.Trace.AddNodes(m_component, m_node);
            m_trace.Trace.AddEdges(m_edges);
            m_trace.Trace.AddConnections(m_connections);
            // Levels are written back only after all edges and connections are re-added, using the
            // values captured at construction.
            m_trace.Trace.SetLevels(m_oldLevelNodes, m_oldLevels);

            return new intern.ObjectEditStateChange(m_trace);
        }

        #endregion
    }
}

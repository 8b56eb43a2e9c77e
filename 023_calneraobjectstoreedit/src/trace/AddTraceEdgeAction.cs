/*
 * Undoable edit that adds an edge between two existing trace nodes. The constructor picks the edge
 * kind and precomputes the branch level the end node will get. Redo and Undo register or
 * unregister the edge with the location provider, set or restore the end node's level, and add or
 * remove the edge through the trace call that matches its type.
 */
using System;

namespace calnera.objectstore.edit.trace
{
    class AddTraceEdgeAction : intern.IObjectEditAction
    {
        private TraceEditSupport m_trace;

        public AddTraceEdgeAction(TraceEditSupport trace, TraceNode startNode, TraceNode endNode,
            bool directed = false, TracePoint[]? points = null, int color = 0, StorageObject? geometry = null)
        {
            m_trace = trace;
            TraceComponent startComponent = trace.Trace.GetComponent(startNode);
            TraceComponent endComponent = trace.Trace.GetComponent(endNode);
            // Components are compared by reference. Nodes in different components yield a
            // TraceComponentConnection, which Redo and Undo later detect with a type test.
            if (startComponent == endComponent)
            {
                Edge = new TraceEdge(
                    -1, startNode, endNode, directed, points, color,
                    geometry == null ? 0 : geometry.Id
                    );
            }
            else
            {
                Edge = new TraceComponentConnection(
                    -1, startComponent, startNode, endComponent, endNode, directed, points, color,
                    geometry == null ? 0 : geometry.Id
                    );
            }
            // The new level is one more than the highest level among end nodes of edges already
            // leaving startNode, or 0 when there are none. For example, existing end levels 0 and
            // 2 give 3. It is computed before this edge exists, so the edge does not count itself.
            m_oldEndNodeLevel = endNode.BranchLevel;
            m_newEndNodeLevel = -1;
            foreach (var conn in trace.Trace.GetOutgoing(startNode))
            {
                m_newEndNodeLevel = Math.Max(m_newEndNodeLevel, conn.EndNode.BranchLevel);
            }
            ++m_newEndNodeLevel;

        }

        #region Implementation of IObjectEditAction

        public intern.ObjectEditStateChange Redo()
        {
            m_trace.LocationProvider.Add(m_trace, Edge);
            // The level is set before the edge joins the trace, and Undo puts back the value
            // captured at construction.
            Edge.EndNode.BranchLevel = this.m_newEndNodeLevel;
            if (Edge is TraceComponentConnection conn)
            {
                m_trace.Trace.AddConnections(conn);
            }
            else
            {
                m_trace.Trace.AddEdges(Edge);
            }
            return new intern.ObjectEditStateChange(m_trace);
        }

        public intern.ObjectEditStateChange Undo()
        {
            m_trace.LocationProvider.Remove(m_trace, Edge);
            Edge.EndNode.BranchLevel = this.m_oldEndNodeLevel;
            if (Edge is TraceComponentConnection conn)
            {
                m_trace.Trace.RemoveConnections(conn);
            }
            else
            {
                m_trace.Trace.RemoveEdges(Edge);
            }
            return new intern.ObjectEditStateChange(m_trace);
        }

        #endregion

        public TraceEdge Edge { get; }
        public int m_oldEndNodeLevel;
        public int m_newEndNodeLevel;
    }
}

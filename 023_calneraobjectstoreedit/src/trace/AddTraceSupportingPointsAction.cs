/*
 * Undoable edit that inserts supporting points into an edge at a given index and removes them
 * again on Undo. Because the points change the edge's shape, both directions first take the edge
 * out of the location provider, together with its start or end node when the index lies outside
 * the existing points. They then change the trace and add the objects back, so the provider sees
 * the new geometry.
 */
namespace calnera.objectstore.edit.trace
{
    class AddTraceSupportingPointsAction : intern.IObjectEditAction
    {
        private TraceEditSupport m_trace;
        private TraceEdge m_edge { get; }
        private int m_index { get; }
        private TracePoint[] m_points { get; }
        private bool m_updatesStartNode;
        private bool m_updatesEndNode;

        public AddTraceSupportingPointsAction(TraceEditSupport trace, TraceEdge edge, int index, params TracePoint[] points)
        {
            m_trace = trace;
            m_edge = edge;
            m_index = index;
            m_points = points;
            // A negative index involves the start node, and an index past the current point count
            // involves the end node. For example, with 4 points, index 5 sets m_updatesEndNode but
            // index 4 does not. Both flags use the count at construction.
            m_updatesStartNode = m_index < 0;
            m_updatesEndNode = m_index > m_edge.SupportingPoints.Length;
        }

        public intern.ObjectEditStateChange Redo()
        {
            if (m_updatesStartNode)
            {
                m_trace.LocationProvider.Remove(m_trace, m_edge.StartNode);
            }
            if (m_updatesEndNode)
            {
                m_trace.LocationProvider.Remove(m_trace, m_edge.EndNode);
            }
            m_trace.LocationProvider.Remove(m_trace, m_edge);
            m_trace.Trace.AddSupportingPoints(m_edge, m_index, m_points);
            if (m_updatesStartNode)
            {
                m_trace.LocationProvider.Add(m_trace, m_edge.StartNode);
            }
            if (m_updatesEndNode)
            {
                m_trace.LocationProvider.Add(m_trace, m_edge.EndNode);
            }
            m_trace.LocationProvider.Add(m_trace, m_edge);
            return new intern.ObjectEditStateChange(this.m_trace);
        }

        public intern.ObjectEditStateChange Undo()
        {
            if (m_updatesStartNode)
            {
                m_trace.LocationProvider.Remove(m_trace, m_edge.StartNode);
            }
            if (m_updatesEndNode)
            {
                m_trace.LocationProvider.Remove(m_trace, m_edge.EndNode);
            }
            m_trace.LocationProvider.Remove(m_trace, m_edge);
            // Removes the inclusive range from index to index+count-1; for example, index 2 with 3
            // points clears 2 through 4. Nothing is removed when no points were given.
            if (m_points.Length > 0)
            {
                m_trace.Trace.RemoveSupportingPoints(m_edge, m_index, m_index + m_points.Length - 1);
            }
            if (m_updatesStartNode)
            {
                m_trace.LocationProvider.Add(m_trace, m_edge.StartNode);
            }
            if (m_updatesEndNode)
            {
                m_trace.LocationProvider.Add(m_trace, m_edge.EndNode);
            }
            m_trace.LocationProvider.Add(m_trace, m_edge);
            return new intern.ObjectEditStateChange(m_trace);
        }
    }
}

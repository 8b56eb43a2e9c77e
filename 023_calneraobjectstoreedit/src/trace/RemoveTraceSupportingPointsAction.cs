/*
 * Removes a contiguous run of supporting points from one trace edge and puts it back on Undo. A
 * negative start index, or an end index at or past the point count, extends the run to the start
 * or end node's position. In that case the matching node's location entry is refreshed along with
 * the edge's.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.edit.intern;
using calnera.objectstore.edit.trace;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// action to remove a range of supporting points of a trace edge
    /// </summary>
    internal class RemoveTraceSupportingPointsAction : IObjectEditAction
    {
        private TraceEdge m_edge { get; }
        private int m_index { get; }
        private TracePoint[] m_points { get; }

        private TraceEditSupport m_trace;
        private bool m_updatesStartNode;
        private bool m_updatesEndNode;

        public RemoveTraceSupportingPointsAction(TraceEditSupport trace, TraceEdge edge, int startIndex, int endIndex)
        {
            m_trace = trace;
            m_edge = edge;
            m_index = startIndex;

            // Example with points [a, b, c, d]: indices 1..2 store [b, c], -1..1 store [start
            // position, a, b], and 2..4 store [c, d, end position].
            if (startIndex < 0)
            {
                m_points = new[] { edge.StartNode.Position }.Concat(m_edge.SupportingPoints.Take(endIndex + 1)).ToArray();
            }
            else if (endIndex >= m_edge.SupportingPoints.Length)
            {
                m_points = m_edge.SupportingPoints.Skip(startIndex).Concat([edge.EndNode.Position]).ToArray();
            }
            else
            {
                m_points = m_edge.SupportingPoints.Skip(startIndex).Take(endIndex - startIndex + 1).ToArray();
            }

            // These flags decide whether the start or end node's location entry is removed and
            // re-added around the change.
            m_updatesStartNode = startIndex < 0;
            m_updatesEndNode = endIndex >= m_edge.SupportingPoints.Length;
        }

        public ObjectEditStateChange Redo()
        {
            if (m_updatesStartNode)
                m_trace.LocationProvider.Remove(m_trace, new TraceNode[] { m_edge.StartNode });
            if (m_updatesEndNode)
                m_trace.LocationProvider.Remove(m_trace, new TraceNode[] { m_edge.EndNode });
            m_trace.LocationProvider.Remove(m_trace, m_edge);

            // The end index is rebuilt from the stored count. In the -1..1 case, three points give
            // -1 + 3 - 1 = 1.
            m_trace.Trace.RemoveSupportingPoints(m_edge, m_index, m_index + m_points.Length - 1);

            if (m_updatesStartNode)
                m_trace.LocationProvider.Add(m_trace, new TraceNode[] { m_edge.StartNode });
            if (m_updatesEndNode)
                m_trace.LocationProvider.Add(m_trace, new TraceNode[] { m_edge.EndNode });
            m_trace.LocationProvider.Add(m_trace, m_edge);

            return new ObjectEditStateChange(m_trace);
        }

        public ObjectEditStateChange Undo()
        {
            if (m_updatesStartNode)
                m_trace.LocationProvider.Remove(m_trace, new TraceNode[] { m_edge.StartNode });
            if (m_updatesEndNode)
                m_trace.LocationProvider.Remove(m_trace, new TraceNode[] { m_edge.EndNode });
            m_trace.LocationProvider.Remove(m_trace, m_edge);

            // The stored points go back at the same index, with the start or end node position
            // included where it was captured.
            m_trace.Trace.AddSupportingPoints(m_edge, m_index, m_points);

            if (m_updatesStartNode)
                m_trace.LocationProvider.Add(m_trace, new TraceNode[] { m_edge.StartNode });
            if (m_updatesEndNode)
                m_trace.LocationProvider.Add(m_trace, new TraceNode[] { m_edge.EndNode });
            m_trace.LocationProvider.Add(m_trace, m_edge);

            return new ObjectEditStateChange(m_trace);
        }
    }
}

/*
 * Undoable edit that replaces one supporting point of a trace edge, chosen by index. The
 * constructor reads the point at that index for Undo, so nothing else should change that slot in
 * between. Redo and Undo wrap the write in Remove and Add calls on the location provider.
 */
using calnera.objectstore.edit.intern;

namespace calnera.objectstore.edit.trace {
    class MoveTraceSupportingPointAction : IObjectEditAction {
        TraceEditSupport m_trace;
        TraceEdge m_edge;
        int m_index;

        TracePoint m_oldPosition;
        TracePoint m_newPosition;

        public MoveTraceSupportingPointAction (TraceEditSupport trace, TraceEdge edge, int index, TracePoint point) {
            m_trace = trace;
            m_edge = edge;
            m_index = index;

            m_oldPosition = m_edge.SupportingPoints [index];
            m_newPosition = point;
        }

        public ObjectEditStateChange Redo ( ) {
            m_trace.LocationProvider.Remove (m_trace, m_edge, m_index, m_index);
            // Only this index's slot is written, and the edge's other supporting points stay as
            // they were.
            m_edge.SupportingPoints [m_index] = m_newPosition;
            m_trace.LocationProvider.Add (m_trace, m_edge, m_index, m_index);

            return new ObjectEditStateChange (m_trace);
        }

        public ObjectEditStateChange Undo ( ) {
            m_trace.LocationProvider.Remove (m_trace, m_edge, m_index, m_index);
            m_edge.SupportingPoints [m_index] = m_oldPosition;
            m_trace.LocationProvider.Add (m_trace, m_edge, m_index, m_index);

            return new ObjectEditStateChange (m_trace);
        }
    }
}

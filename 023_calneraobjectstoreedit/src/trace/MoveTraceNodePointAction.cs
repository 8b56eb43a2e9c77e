/*
 * Undoable edit that moves one trace node. The constructor records the node's current position for
 * Undo, so it must be built before the node moves. Redo and Undo take the node out of the trace's
 * location provider, set its position, add it back, and report the trace changed.
 */
using calnera.objectstore.edit.intern;

namespace calnera.objectstore.edit.trace {
    class MoveTraceNodePointAction : IObjectEditAction {
        TraceEditSupport m_trace;
        TraceNode m_node;

        TracePoint m_oldPosition;
        TracePoint m_newPosition;

        public MoveTraceNodePointAction (TraceEditSupport trace, TraceNode node, TracePoint point) {
            m_trace = trace;
            m_node = node;

            m_oldPosition = node.Position;
            m_newPosition = point;
        }

        public ObjectEditStateChange Redo ( ) {
            // Removing before the write and adding after it keeps the provider's entry matched to
            // the node's position.
            m_trace.LocationProvider.Remove (m_trace, m_node);
            m_node.Position = m_newPosition;
            m_trace.LocationProvider.Add (m_trace, m_node);

            return new ObjectEditStateChange (m_trace);
        }

        public ObjectEditStateChange Undo ( ) {
            m_trace.LocationProvider.Remove (m_trace, m_node);
            m_node.Position = m_oldPosition;
            m_trace.LocationProvider.Add (m_trace, m_node);

            return new ObjectEditStateChange (m_trace);
        }
    }
}

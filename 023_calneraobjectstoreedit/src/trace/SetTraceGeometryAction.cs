/*
 * Changes which storage object a trace part references, as an undoable edit; a null geometry
 * stores id 0, and Redo and Undo just assign the new or the saved id to the part's
 * ReferenceObjectId.
 */
namespace calnera.objectstore.edit.trace
{
    using calnera.objectstore.edit.intern;
    
    class SetTraceGeometryAction : IObjectEditAction
    {
        TraceEditSupport m_trace;
        TraceBase m_part;

        long m_oldGeometry;
        long m_newGeometry;

        public SetTraceGeometryAction(TraceEditSupport trace, TraceBase part, StorageObject geometry)
        {
            m_trace = trace;
            m_part = part;
            // The previous id is read when the action is built, so Undo restores the value from
            // that moment.
            m_oldGeometry = part.ReferenceObjectId;
            m_newGeometry = geometry?.Id ?? 0;
        }

        public ObjectEditStateChange Redo()
        {
            m_part.ReferenceObjectId = m_newGeometry;
            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }

        public ObjectEditStateChange Undo()
        {
            m_part.ReferenceObjectId = m_oldGeometry;
            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }
    }
}

/*
 * Undoable edit that adds one new component to the trace held by a TraceEditSupport: Redo adds it,
 * Undo removes the same instance, and each returns a state change for that trace.
 */
namespace calnera.objectstore.edit.trace
{
    class AddTraceComponentAction : intern.IObjectEditAction
    {
        private TraceEditSupport m_trace;

        public AddTraceComponentAction(TraceEditSupport trace,
            SemanticType type = SemanticType.DEFAULT, int color = 0, StorageObject? geometry = null)
        {
            m_trace = trace;
            // Built once with id -1, and a null geometry becomes id 0, so every Redo re-adds this
            // same object.
            this.Component = new TraceComponent(
                -1,
                type,
                color,
                geometry == null ? 0 : geometry.Id
                );

        }

        #region Implementation of IObjectEditAction

        public intern.ObjectEditStateChange Redo()
        {
            m_trace.Trace.AddComponent(Component);
            return new intern.ObjectEditStateChange(m_trace);
        }

        public intern.ObjectEditStateChange Undo()
        {
            m_trace.Trace.RemoveComponent(Component);
            return new intern.ObjectEditStateChange(m_trace);
        }

        #endregion

        public TraceComponent Component { get; }
    }
}

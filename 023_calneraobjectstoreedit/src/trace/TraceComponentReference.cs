/*
 * Pairs a trace component with the edit support that owns it; both values are fixed at
 * construction.
 */
namespace calnera.objectstore.edit.trace
{
    public class TraceComponentReference
    {
        public TraceComponentReference(TraceEditSupport editSupport, TraceComponent component)
        {
            EditSupport = editSupport;
            Component = component;
        }

        public TraceEditSupport EditSupport { get; }
        public TraceComponent Component { get; }
    }
}

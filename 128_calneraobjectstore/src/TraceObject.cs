/*
 * Parent storage object of the trace type holding one TraceLayout through a plain backing field.
 */
namespace calnera.objectstore
{
    public class TraceObject : ParentObject
    {
        TraceLayout m_layout;

        public override byte NumericTypeId => (byte)ObjectType.Trace;

        public virtual TraceLayout Layout { get => m_layout; set => m_layout = value; }
    }
}

/*
 * Wraps a long scope number; as a record struct, its equality compares that value.
 */
namespace calnera.objectstore
{
    public readonly record struct ScopeID
    {
        private readonly long m_value;

        public ScopeID(long value)
        {
            m_value = value;
        }

        public long Value => m_value;
    }
}

/*
 * Pairs a scope identifier with a mapping string, both settable only during initialization.
 */
namespace calnera.objectstore
{
    public class ScopeInfo
    {
        public ScopeID Id { get; init; }

        public string Mapping { get; init; }
    }
}

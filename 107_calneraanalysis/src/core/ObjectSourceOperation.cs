/*
 * Declares a settable object name pattern and a query for whether it is supported.
 */
namespace calnera.analysis.core
{
    public interface ObjectSourceOperation
    {
        string ObjectNamePattern { get; set; }

        bool SupportsObjectNamePattern();
    }
}

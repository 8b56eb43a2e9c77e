/*
 * Fallback preferences that return a freshly constructed default instance on every request.
 */
namespace calnera.analysis;

internal class NullAnalysisPreferences : IAnalysisPreferences
{
    public T GetPreferences<T>()
        where T : class, new()
    {
        return new T();
    }
}

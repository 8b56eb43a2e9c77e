/*
 * Creates style engines; each result is IDisposable, so the caller should dispose it.
 */
namespace calnera.objectstore.styles
{
    public interface IObjectStyleEngineFactory
    {
        IObjectStyleEngine Create();
    }
}

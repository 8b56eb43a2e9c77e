/*
 * Wraps another aggregation store factory and forwards store and command creation to it. Its
 * Dispose does nothing, so disposing the wrapper leaves the inner factory untouched.
 */
namespace calnera.objectstore.aggregation;

internal class AggregationStoreFactoryProxy : IAggregationStoreFactory
{
    readonly IAggregationStoreFactory m_innerFactory;

    public AggregationStoreFactoryProxy(IAggregationStoreFactory factory)
    {
        // A null factory is rejected at construction, so the forwarding calls never meet a null
        // inner factory.
        m_innerFactory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    public IAggregationStore CreateStore()
    {
        return m_innerFactory.CreateStore();
    }

    public IAggregationStoreCommands CreateCommands()
    {
        return m_innerFactory.CreateCommands();
    }

    public void Dispose()
    {
    }
}

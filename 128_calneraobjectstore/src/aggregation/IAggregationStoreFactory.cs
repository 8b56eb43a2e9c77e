/*
 * Declares a disposable factory that creates aggregation stores and command objects.
 */
namespace calnera.objectstore.aggregation;

public interface IAggregationStoreFactory : IDisposable
{
    IAggregationStore CreateStore();
    IAggregationStoreCommands CreateCommands();
}

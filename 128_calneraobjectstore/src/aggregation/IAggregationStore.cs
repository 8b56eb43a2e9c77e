/*
 * Declares a disposable aggregation store that hands out command objects.
 */
namespace calnera.objectstore.aggregation;

public interface IAggregationStore : IDisposable
{
    IAggregationStoreCommands CreateCommands();
}

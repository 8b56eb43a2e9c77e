/*
 * Marks a type that exposes an aggregation store factory; the object store factory extensions test
 * for it.
 */
namespace calnera.objectstore.aggregation;

public interface IHasAggregationStoreFactory
{
    IAggregationStoreFactory AggregationStoreFactory { get; }
}

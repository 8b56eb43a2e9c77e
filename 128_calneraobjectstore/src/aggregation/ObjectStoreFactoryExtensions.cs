/*
 * Gives an object store factory access to an aggregation store factory when the factory's runtime
 * type also implements the provider interface. Both methods wrap the provider's factory in a new
 * proxy on every call, and that proxy's Dispose is empty. TryGet returns null for other factories,
 * while Get throws InvalidOperationException.
 */
using calnera.objectstore;
using calnera.objectstore.aggregation;

namespace calnera.objectstore.aggregation;

public static class ObjectStoreFactoryExtensions
{
    public static IAggregationStoreFactory? TryGetAggregationStoreFactory(this IObjectStoreFactory objectStoreFactory)
    {
        if (objectStoreFactory is IHasAggregationStoreFactory aggregationStoreProvider)
        {
            return new AggregationStoreFactoryProxy(aggregationStoreProvider.AggregationStoreFactory);
        }
        return null;
    }

    public static IAggregationStoreFactory GetAggregationStoreFactory(this IObjectStoreFactory objectStoreFactory)
    {
        if (objectStoreFactory is IHasAggregationStoreFactory aggregationStoreProvider)
        {
            return new AggregationStoreFactoryProxy(aggregationStoreProvider.AggregationStoreFactory);
        }

        throw new InvalidOperationException("The object store does not support an aggregation store.");
    }
}

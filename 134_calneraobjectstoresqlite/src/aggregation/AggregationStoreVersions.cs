/*
 * Schema version from which the aggregation commands are allowed to run.
 */
using System;

namespace calnera.objectstore.sqlite.aggregation
{
    internal static class AggregationStoreVersions
    {
        internal static Version Initial = new Version(2, 6);
    }
}

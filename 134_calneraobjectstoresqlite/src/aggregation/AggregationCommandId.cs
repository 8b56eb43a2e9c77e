/*
 * Names each prepared SQL statement of the aggregation store, grouped by table prefix.
 */
namespace calnera.objectstore.sqlite.aggregation
{
#pragma warning disable CA1711 // Identifiers should not have incorrect suffix
    /// <summary>
    /// The command factory caches commands keyed by these values; a new member needs a matching
    /// case in its switch, or creating the command throws ArgumentOutOfRangeException.
    /// </summary>
    internal enum AggregationCommandId
    {
        Feature_GetAllForRun,
        Feature_GetOrCreate,
        Feature_Remove,

        Run_GetOrCreate,
        Run_Get,
        Run_GetAll,
        Run_GetAllForIdentifier,
        Run_Remove,
        Run_UpdateSetup,

        Region_GetAllForRun,
        Region_InsertOrUpdate,
        Region_Remove,

        Statistics_InsertOrUpdate,
        Statistics_GetAllForRun
    }
#pragma warning restore CA1711 // Identifiers should not have incorrect suffix
}

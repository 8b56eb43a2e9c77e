/*
 * Immutable description of a named group: its scope and the object id selection that fills it.
 */
using calnera.objectstore;

namespace calnera.analysisoperations.grouping;

internal record GroupDefinition
{
    public required ScopeID ScopeID { get; init; }
    public required string GroupName { get; init; }

    public required FindObjectIdSelection Selection { get; init; }
}

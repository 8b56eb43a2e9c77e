namespace calnera.objectstore;

/// <summary>
/// Mode for combining several tags when selecting objects.
/// </summary>
public enum TagSelectionMode
{
    AnyTag,
    AllTags,
    ObjectsWithoutTag,
    // The names the SQLite queries use for the values above.
    HasAny = AnyTag, Any = AnyTag, HasAll = AllTags, All = AllTags, // the names of the object table (109)
    Or = AnyTag,
    OrTag = AnyTag,
    OrTags = AnyTag,
    AndTag = AllTags,
    NoTag = ObjectsWithoutTag,
    NoTags = ObjectsWithoutTag,
    MatchAny = AnyTag, MatchAll = AllTags, // the names of the object style filters (082)
    Single = AnyTag, // objects carrying one of the given tags (the training export of 006)
    AndTags = AllTags, // the draw tool (109)
    ObjectContainsAllSelectedTags = AllTags, ObjectContainsAnyOfTheSelectedTags = AnyTag // the trace tool (086)
}

namespace calnera.objectstore;

/// <summary>
/// Mode for combining several tags when selecting objects.
/// </summary>
public enum TagSelectionMode
{
    AnyTag,
    AllTags,
    ObjectsWithoutTag
}

namespace calnera.objectstore.commands.convert
{
    /// <summary>
    /// Object kinds MoveObjectsHelper may move, keyed by the store's type codes (ObjectTypes).
    /// Segment and Tracking are the store's Segment and Track; the store has no code for the other
    /// kinds, so their values match no stored object.
    /// </summary>
    internal enum StorageObjectType
    {
        Segment = ObjectTypes.Segment,
        Tracking = ObjectTypes.Track,
        Correction = -1,
        Validation = -2,
        Annotation = -3,
        ReOrigin = -4,
        Lineage = -5
    }
}

/*
 * Holds string keys for tag data. Because they are const, their values are compiled into every
 * caller.
 */
namespace calnera.objectstore;

public static class TagDataKeys
{
    public const string PersistentFeatures = "PersistentFeatureIds";

}

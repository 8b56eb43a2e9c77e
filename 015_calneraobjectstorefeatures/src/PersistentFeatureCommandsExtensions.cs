/*
 * Saves one object's values for a persistent feature. The values are converted through the
 * feature's descriptor into a generic feature, serialized to bytes and stored under the feature's
 * ID, which must already be assigned, for example by EnsurePersistentFeatureId.
 */
namespace calnera.objectstore.features;

public static class PersistentFeatureCommandsExtensions
{
    public static void SavePersistentValue(
        this IPersistentFeatureValueCommands self,
        long objectId,
        PersistentFeatureInfo feature,
        IReadOnlyList< object > values
    )
    {
        if ( !feature.ID.HasValue )
        {
            throw new ArgumentException(
                "feature must have an ID, but the argument you supplied does not have an ID.",
                nameof(feature)
            );
        }


        var pf = feature.AsPersistentFeatureValue( values );
        self.SavePersistentValue( objectId, feature.ID.Value, pf.ToBytes() );
    }
}

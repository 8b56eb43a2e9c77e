namespace calnera.objectstore.features
{
    /// <summary>
    /// Extension Methods on IObjectStoreCommands
    /// </summary>
    public static class ObjectStoreCommandExtensions
    {
        /// <summary>
        /// If not exist the persistent Feature with the specified <paramref name="feature"/> definition it will be created.
        /// </summary>
        /// <param name="commands">ObjectStore Commands Interface</param>
        /// <param name="feature">Persistent Feature Definition</param>
        public static long GetOrCreatePersistentFeature(this IObjectStoreCommands commands, IPersistentFeatureDescriptor feature)
        {
            // Returns the id from commands. The descriptor's parameters are serialized so the
            // store can recreate the feature.
            return commands.GetOrCreatePersistentFeature(feature.Id, feature.FactoryID, feature.SerializeParameter());
        }

        /// <summary>
        /// Loads one persistent Feature value.
        /// </summary>
        /// <param name="commands">ObjectStore Commands Interface</param>
        /// <param name="objectId">Object Id</param>
        /// <param name="featureId">Feature Id</param>
        /// <param name="feature">Feature Definition</param>
        public static GenericFeature LoadPersistentValue(this IObjectStoreCommands commands, long objectId, long featureId, IPersistentFeatureDescriptor feature)
        {
            // The raw bytes are decoded with the descriptor's value data types, so both must match
            // the layout they were stored with.
            var data = commands.GetPersistentValue(objectId, featureId);
            return feature.RestoreFeature(data);
        }
    }
}

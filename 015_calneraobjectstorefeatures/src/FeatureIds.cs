namespace calnera.objectstore.features
{
    /// <summary>
    /// Defines some simple feature ids.
    /// </summary>
    public class FeatureIds
    {
        /// <summary>
        /// Feature id of the ObjectType feature.
        /// </summary>
        public const string ObjectType = "calnera.analysis.features.type";

        /// <summary>
        /// Feature id of the Tags feature.
        /// </summary>
        public const string Tags = "calnera.analysis.features.tags";
    }
}

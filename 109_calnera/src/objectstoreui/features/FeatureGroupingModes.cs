namespace calnera.objectstoreui.features
{
    /// <summary>
    /// Modes to group features
    /// </summary>
    public enum FeatureGroupingModes
    {
        /// <summary>
        /// Group by category
        /// </summary>
        Category,

        /// <summary>
        /// Group by object type
        /// </summary>
        ObjectType,
    }
}

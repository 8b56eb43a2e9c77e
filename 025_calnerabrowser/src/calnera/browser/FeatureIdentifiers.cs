namespace calnera.browser
{
    /// <summary>
    /// Licence feature numbers of the program's modules, as checked with
    /// imagecore.license.LicenseHelper.TryValidateFeature.
    /// </summary>
    public static class FeatureIdentifiers
    {
        /// <summary>
        /// Aggregation of object features (the "Aggregate Features" pipeline operation). The code
        /// names this feature nowhere by number; the licence check refuses it like every feature.
        /// </summary>
        public const int ObjectAggregation = 40;
    }
}

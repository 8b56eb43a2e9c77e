namespace calnera.analysis.classifier
{
    public enum FeatureMode
    {
        /// <summary>
        /// TWOD has value 0, so an unset field defaults to it rather than FALLBACK.
        /// </summary>
        TWOD,
        THREED,
        FALLBACK // for old versions
    }
}

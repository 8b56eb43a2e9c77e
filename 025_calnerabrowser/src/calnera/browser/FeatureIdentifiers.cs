namespace calnera.browser
{
    /// <summary>
    /// Licence features of the program that are no plug-in features (<see cref="runtime.PluginFeatures"/>),
    /// numbered on from them: the aggregation of object features, which the store plug-in registers
    /// its aggregation operations for.
    /// </summary>
    public static class FeatureIdentifiers
    {
        public const int ObjectAggregation = 1 << 12;
    }
}

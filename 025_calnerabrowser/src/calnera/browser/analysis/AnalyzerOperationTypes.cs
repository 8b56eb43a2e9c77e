namespace calnera.browser.runtime
{
    /// <summary>The kind of analysis operation a plug-in feature serves (a feature value for [PluginFeature]).</summary>
    public enum AnalyzerOperationTypes
    {
        VoxelOperation,
    }
}

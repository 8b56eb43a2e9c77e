namespace calnera.browser.runtime
{
    /// <summary>
    /// Extension point ids the plug-ins name in their <see cref="PluginFeatureAttribute"/>.
    /// </summary>
    public static class PluginConstants
    {
        /// <summary>The analysis UI registry's point (operation settings and editors).</summary>
        public const string Analysis_Extensionpoints_UISettings = "analysisframeworkui";

        /// <summary>The analysis core's point (operations and their providers).</summary>
        public const string AnalyisUI_CoreExtensions = "analysis";
    }

    /// <summary>
    /// Vendor ids the plug-ins name in their <see cref="PluginFeatureAttribute"/>.
    /// </summary>
    public static class PluginVendorData
    {
        public const string AppId_DeveloperCopy = "DeveloperCopy";
    }
}

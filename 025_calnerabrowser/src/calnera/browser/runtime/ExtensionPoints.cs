namespace calnera.browser.runtime
{
    /// <summary>
    /// Ids of the extension points the host itself asks the plug-ins for.
    /// </summary>
    public static class ExtensionPoints
    {
        public const string Actions = "calnera.browser.actions";
        public const string Menus = "calnera.browser.menus";
        public const string Palettes = "calnera.browser.palettes";
        public const string PreferencePages = "calnera.browser.preferences";
        public const string Tools = "calnera.browser.tools";
        public const string ViewPanels = "calnera.browser.viewpanels";
        public const string Exporters = "calnera.browser.exporters";
        public const string Viewers = "calnera.browser.viewers";
    }
}

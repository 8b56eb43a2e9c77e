namespace calnera.browser.ui
{
    /// <summary>
    /// The contributions the user interface looks up by id: the viewer types (those of the viewer
    /// manager).
    /// </summary>
    public partial class UIExtensionRegistry
    {
        public ViewerFactoryRegistry ViewerFactories => BrowserUI.ViewerManager.ViewerFactoryRegistry;
    }
}

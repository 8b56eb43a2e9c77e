namespace calnera.browser.ui
{
    /// <summary>
    /// The contributions the user interface looks up by id: the viewer types.
    /// </summary>
    public class UIExtensionRegistry
    {
        public UIExtensionRegistry(ViewerFactoryRegistry viewerFactories)
        {
            ViewerFactories = viewerFactories;
        }

        public ViewerFactoryRegistry ViewerFactories { get; }
    }
}

namespace calnera.browser
{
    public partial class ViewerContext
    {
        /// <summary>The object edit support the viewer's model offers (the 4D viewer's does), or null.</summary>
        public IViewerObjectEditSupport GetViewerObjectEditSupport()
        {
            return getStackViewModel()?.GetAdapter<IViewerObjectEditSupport>();
        }
    }
}

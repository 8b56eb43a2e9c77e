namespace calnera.browser
{
    public partial class ViewerManager
    {
        /// <summary>
        /// Whether the document shown in the viewer context may be taken out of it: the parts
        /// working on the viewer are asked (see <see cref="ViewerContext.CanCloseDocument"/>).
        /// </summary>
        public bool CanCloseViewerContent(ViewerContext viewerContext, object userData)
        {
            return viewerContext == null || viewerContext.CanCloseDocument(userData);
        }
    }
}

namespace calnera.browser
{
    public partial class ViewerDocumentLock
    {
        /// <summary>A lock the viewer holds on another document than its own (for example a result document).</summary>
        public ViewerDocumentLock(ViewerContext viewerContext, Document document) : base(document)
        {
            ViewerContext = viewerContext;
            ReaderOnly = true;
            Label = "Viewer";
        }
    }
}

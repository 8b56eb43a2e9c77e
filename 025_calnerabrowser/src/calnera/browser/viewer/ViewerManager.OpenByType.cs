namespace calnera.browser
{
    public partial class ViewerManager
    {
        /// <summary>
        /// Opens a new viewer of the viewer type with the id (the default viewer type when null)
        /// on the document and makes it the active viewer.
        /// </summary>
        public ViewerContext openViewer(Document document, string viewerFactoryId)
        {
            if (viewerFactoryId == null || viewerFactoryId == DefaultViewerId)
            {
                return openViewer(document);
            }
            ViewerContext viewerContext = new ViewerContext();
            viewerContext.setViewerFactory(ViewerFactoryRegistry.getViewerFactory(viewerFactoryId));
            viewerContext.setDocument(document);
            Viewer viewer = new Viewer(viewerContext);
            lock (m_sync)
            {
                m_viewers.Add(viewer);
            }
            activateViewer(viewer);
            return viewerContext;
        }
    }
}

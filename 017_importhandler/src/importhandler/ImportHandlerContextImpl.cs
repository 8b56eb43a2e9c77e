/*
 * Adapts a ViewerContext to ImportHandlerContext, asking the viewer context for its document on
 * each call instead of storing the document.
 */
using calnera.browser;
using static calnera.BrowserUI;

namespace importhandler
{
    class ImportHandlerContextImpl : ImportHandlerContext
    {
        private ViewerContext m_viewerContext;

        public ImportHandlerContextImpl(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
        }

        public Document GetDocument()
        {
            return m_viewerContext.getDocument();
        }

        public bool HasDocument()
        {
            return m_viewerContext.hasDocument();
        }
    }
}

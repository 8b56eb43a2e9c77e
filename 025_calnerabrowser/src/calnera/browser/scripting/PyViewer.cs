using TeltaTec.Scripting;

namespace calnera.browser.scripting
{
    /// <summary>
    /// A viewer of the program as scripts see it: the calnera.Viewer type, which viewer types
    /// derive from and script extensions add functions to.
    /// </summary>
    [ScriptingType("calnera.Viewer")]
    [ScriptingDoc("Represents a viewer in calnera Pro.")]
    public class PyViewer
    {
        private ViewerContext m_viewerContext;

        [ScriptingIgnore]
        public PyViewer()
        {
        }

        /// <summary>The viewer context the object stands for; null when it stands for no viewer.</summary>
        [ScriptingIgnore]
        public ViewerContext GetViewerContext()
        {
            return m_viewerContext;
        }

        [ScriptingIgnore]
        internal void SetViewerContext(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
        }

        [ScriptingDoc("Returns the document shown in this viewer.\r\n" +
            "\r\n" +
            ":return: The document, or None if the viewer shows no document")]
        public Document get_document()
        {
            return m_viewerContext?.getDocument();
        }
    }
}

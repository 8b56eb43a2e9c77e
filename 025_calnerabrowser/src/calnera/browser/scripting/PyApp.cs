using TeltaTec.Scripting;

namespace calnera.browser.scripting
{
    /// <summary>
    /// The program as scripts see it: the calnera.App type, which script extensions add
    /// functions to.
    /// </summary>
    [ScriptingType("calnera.App")]
    [ScriptingDoc("Represents the calnera Pro application.")]
    public class PyApp
    {
        [ScriptingIgnore]
        public PyApp()
        {
        }

        [ScriptingDoc("Returns the active viewer.\r\n" +
            "\r\n" +
            ":return: The active viewer, or None if no viewer is open")]
        public static PyViewer get_active_viewer()
        {
            Viewer viewer = BrowserUI.ViewerManager.getActiveViewer();
            if (viewer == null)
                return null;

            // The viewer type gives the object of its own script type (a 4D viewer a
            // calnera.Viewer4D); it stands for this viewer's context.
            PyViewer pyViewer = viewer.getViewerFactory()?.getPythonViewerObject(viewer) ?? new PyViewer();
            pyViewer.SetViewerContext(viewer.getViewerContext());
            return pyViewer;
        }
    }
}

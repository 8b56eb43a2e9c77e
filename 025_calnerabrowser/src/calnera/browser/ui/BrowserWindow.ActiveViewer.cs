using System.Linq;

namespace calnera.browser
{
    public partial class BrowserWindow
    {
        public Viewer GetActiveViewer()
        {
            return BrowserUI.ViewerManager.getActiveViewer();
        }

        public IViewPanel GetViewPanel()
        {
            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            return BrowserUI.ViewerManager.GetShownViewPanels(viewerContext).FirstOrDefault();
        }
    }
}

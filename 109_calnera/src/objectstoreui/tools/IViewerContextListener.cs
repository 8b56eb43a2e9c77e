using calnera.browser;

namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Interface of changed viewer context
    /// </summary>
    internal interface IViewerContextListener
    {
        /// <summary>
        /// Handle changes occured by the viewer context
        /// </summary>
        /// <param name="source">Source viewer context</param>
        /// <param name="change">Very type of change</param>
        void ViewerContextModified(ViewerContext source, ViewerContextChange change);
    }
}

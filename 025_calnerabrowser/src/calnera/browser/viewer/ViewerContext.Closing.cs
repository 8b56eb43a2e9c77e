using System.ComponentModel;

namespace calnera.browser
{
    public partial class ViewerContext
    {
        /// <summary>Raised before the viewer closes; a handler that sets Cancel keeps it open.</summary>
        public event CancelEventHandler ViewerContextClosing;

        /// <summary>Asks the parts working on the viewer whether it may close.</summary>
        internal bool OnViewerContextClosing()
        {
            var args = new CancelEventArgs();
            ViewerContextClosing?.Invoke(this, args);
            return !args.Cancel;
        }
    }
}

using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysisui.viewpanel;
// using calnera.objectstore.view.UI.documents; (not in this code base; nothing of it is used here)

namespace calnera.analysisui.controls
{
    public enum PipelineStatus
    {
        /// <summary>
        /// Numbering starts at 1, so zero, the default, names no status. ReadyToRun is 8.
        /// </summary>
        Running = 1,
        Stopping,
        Resetting,
        Reverting,
        Error,
        Warning,
        Finished,
        ReadyToRun
    }
}

using System.Timers;
using System.Windows.Forms;
using calnera.analysis.ui;
using calnera.analysisui.viewpanel;
using calnera.objectstore;
// using calnera.objectstore.view.UI; (not in this code base; nothing of it is used here)
// using calnera.shared.scripting; (not in this code base; nothing of it is used here)
// using calnera.analysisui.app; (not in this code base; nothing of it is used here)
using calnera.browser;
// using calnera.objectstore.runcommands; (not in this code base; nothing of it is used here)
// using calnera.objectstore.featurecalculation; (not in this code base; nothing of it is used here)
// using ShareUI.CS.dialogs; (not in this code base; nothing of it is used here)

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Stopping sits between Running and Stopped. Completed is distinct from Stopped, so a finished
    /// run can be told apart from a halted one.
    /// </summary>
    public enum RunnerState
    {
        Stopped,
        Running,
        Stopping,
        Completed
    }
}

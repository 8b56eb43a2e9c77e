using System.Timers;
using System.Windows.Forms;
using calnera.analysis.ui;
using calnera.analysisui.viewpanel;
using calnera.objectstore;
using calnera.objectstore.view.UI;
using calnera.shared.scripting;
using calnera.analysisui.app;
using calnera.browser;
using calnera.objectstore.runcommands;
using calnera.objectstore.featurecalculation;
using ShareUI.CS.dialogs;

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

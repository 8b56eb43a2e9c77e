using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.viewpanel;
// using calnera.objectstore.view.UI.documents; (not in this code base; nothing of it is used here)
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// Mirrors IContextMenuSettingsControl. Items are added in Init and adjusted in OnMenuOpening
    /// using the editable flag.
    /// </summary>
    internal interface IOperationActionAdapter
    {
        void Init(ToolStripItemCollection toolStripItemCollection);
        void OnMenuOpening(bool settingsEditable);
    }

    internal interface IOperationActionOwner
    {
        OperationAdapter OperationAdapter { get; }
        IOperationViewPart ViewPart { get; }
        IExperimentAdapter ExperimentAdapter { get; }
    }
}

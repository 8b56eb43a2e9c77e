using calnera.analysis.core;
// using calnera.analysisui.viewpanel.tools; (not in this code base; nothing of it is used here)
using calnera.browser;
// using calnera.objectstore.messages.types; (not in this code base; nothing of it is used here)
// using calnera.objectstore.samples; (not in this code base; nothing of it is used here)
// using calnera.objectstore.view.DomainFeatures.Messages; (not in this code base; nothing of it is used here)
// using calnera.objectstore.view.tagspec; (not in this code base; nothing of it is used here)
// using calnera.shared.logging; (not in this code base; nothing of it is used here)
// using calnera.shared.uiadapter; (not in this code base; nothing of it is used here)
// using ShareUI.CS; (not in this code base; nothing of it is used here)
// using ShareUI.CS.controls; (not in this code base; nothing of it is used here)
// using ShareUI.CS.dialogs; (not in this code base; nothing of it is used here)
using System.Windows.Forms;
using calnera.objectstore.styles;
// using calnera.objectstore.view.UI; (not in this code base; nothing of it is used here)
using calnera.objectstore;
// using calnera.objectstore.runcommands; (not in this code base; nothing of it is used here)
// using calnera.objectstore.messages.payload; (not in this code base; nothing of it is used here)
using calnera.analysisui.controls;

namespace calnera.analysisui.multiRunPanel
{
    internal enum MultiRunCloseReason
    {
        /// <summary>
        /// Unkown is zero, so a close reason that was never set reads as Unkown.
        /// </summary>
        Unkown,
        GoToPipeline,
        GoToHome,
    }

    /// <summary>
    /// Collects the commands the multi-run view binds to, so the view needs no reference to the
    /// panel that implements them.
    /// </summary>
    internal interface IMultiRunCommandSite
    {
        Vision.Wpf.Controls.IRelayCommand CloseCommand { get; }

        Vision.Wpf.Controls.IRelayCommand RunCommand { get; }
        Vision.Wpf.Controls.IRelayCommand StopCommand { get; }

        /// <summary>
        /// HomeCommand and GoToPipelineCommand correspond to the GoToHome and GoToPipeline close
        /// reasons.
        /// </summary>
        Vision.Wpf.Controls.IRelayCommand HomeCommand { get; }
        Vision.Wpf.Controls.IRelayCommand ExpandAllCommand { get; }
        Vision.Wpf.Controls.IRelayCommand CollapseAllCommand { get; }
        Vision.Wpf.Controls.IRelayCommand GoToPipelineCommand { get; }
        Vision.Wpf.Controls.IRelayCommand SelectWellsCommand { get; }

        Vision.Wpf.Controls.IRelayCommand ExportPipelineCommand { get; }
        Vision.Wpf.Controls.IRelayCommand PreferencesCommand { get; }
        Vision.Wpf.Controls.IRelayCommand HelpCommand { get; }
        Vision.Wpf.Controls.IRelayCommand GoToFieldCommand { get; }
    }
}

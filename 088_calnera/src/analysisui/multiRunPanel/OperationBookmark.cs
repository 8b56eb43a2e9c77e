using calnera.analysis.core;
using calnera.analysisui.viewpanel.tools;
using calnera.browser;
using calnera.objectstore.messages.types;
using calnera.objectstore.samples;
using calnera.objectstore.view.DomainFeatures.Messages;
using calnera.objectstore.view.tagspec;
using calnera.shared.logging;
using calnera.shared.uiadapter;
using ShareUI.CS;
using ShareUI.CS.controls;
using ShareUI.CS.dialogs;
using System.Windows.Forms;
using calnera.objectstore.styles;
using calnera.objectstore.view.UI;
using calnera.objectstore;
using calnera.objectstore.runcommands;
using calnera.objectstore.messages.payload;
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

/*
 * A WinForms view panel that hosts the WPF MultiRunControl through an ElementHost inside a
 * BorderPanel, with the control bound to the view model of a MultiRunController. Building the
 * panel creates the controller with the viewer context and at once starts the run if the run
 * command allows it. Close may be refused by the controller unless it is forced. Once it goes
 * ahead, it logs the close reason and then detaches and disposes the controller and unbinds the
 * WPF control, so later calls find both fields null. SubViewChanged passes a new viewer context to
 * the controller only while it is still alive.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using BrowserControls;
using calnera.analysisui.documents;
using calnera.browser;

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Creates a panel hosting the multi-run view
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    public class MultiRunPanel : Control, IViewPanel
    {
        ElementHost host;
        FrameworkElement panel;
        BorderPanel contentPanel;
        MultiRunController? controller;

        public MultiRunPanel(ViewerContext viewerContext)
        {
            controller = new MultiRunController()
            {
                ViewerContext = viewerContext,
            };
            panel = new MultiRunControl { DataContext = controller.MultiRunVM};
            host = new ElementHost()
            {
                Dock = DockStyle.Fill,
                Child = panel,
            };
            host.Font = new System.Drawing.Font("Segoe UI", 9F);

            contentPanel = new BorderPanel();
            contentPanel.AutoSize = true;
            contentPanel.BorderSides = BorderPanelSides.Left | BorderPanelSides.Right | BorderPanelSides.Top;
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Controls.Add(host);
            base.Controls.Add(contentPanel);

            // The multi-run starts as soon as the panel is built, with no separate user action,
            // whenever the controller's run command reports that it can execute.
            if (controller.RunCommand.CanExecute(null))
            {
                controller.RunCommand.Execute(null);
            }
        }

        public string ViewPanelId => MultiRunViewPanelDescriptor.MULTIRUNPANEL_ID;

        public Control ViewPanelControl => this;

        public bool Close(bool force)
        {
            if (!force && controller != null && !controller.CheckCloseInformUser())
            {
                controller.CloseReason = MultiRunCloseReason.Unkown; // set to unkown so that no product analytics happen
                return false;
            }

            // This runs before the controller is released because the reason is read from it. A
            // second Close after a successful one finds the controller null and logs a null
            // reason, which produces only the plain "panel_close" event.
            MultiRunPALogging.LogPanelClose(controller?.CloseReason);

            if (controller != null)
            {
                controller.ViewerContext = null;
                controller.Dispose();
                controller = null;
            }

            if (panel != null)
            {
                panel.DataContext = null;
                panel = null;
            }

            return true;
        }

        public void SubViewChanged(ViewerContext newSubViewer)
        {
            if (controller != null)
            {
                controller.ViewerContext = newSubViewer;
            }
        }

        /// <summary>
        /// F1 on the panel opens the multiple-image-analysis help topic and marks the event handled
        /// so it does not go further.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ShowHelp();
            hevent.Handled = true;
        }

        public static void ShowHelp()
        {
            ContextHelpProvider.ShowHelp(DocumentationContextIds.MultipleImageAnalysis);
        }
    }
}

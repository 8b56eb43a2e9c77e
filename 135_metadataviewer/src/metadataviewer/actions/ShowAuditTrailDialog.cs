/*
 * Data/Tools menu action that opens a modal audit trail window for the current document. Run
 * builds a view model from the viewer's document, sets it as the window's DataContext and shows
 * the window. Any exception along the way is logged and reported to the user in a message box
 * instead of being passed on.
 */
using calnera.browser;
using static calnera.BrowserUI;
using Microsoft.Extensions.Logging;
using metadataviewer.dialogs;
using System;
using System.Windows;

namespace metadataviewer.actions
{
    class ShowAuditTrailDialog : UIContributionInfo
    {
        public ShowAuditTrailDialog()
        {
            id = "infoview.dialogs.audittrail";
            label = "Audit Trail...";
            menubarPath = "Data/Tools";
            tooltip = "Opens a window, displaying the audit trail of the data.";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            try
            {
                var wnd = new AuditTrailDialog();
                // The null-conditional operator passes null to CreateViewModel when no viewer
                // context is given.
                var source = document.AuditTrailSource.CreateViewModel(viewerContext?.getDocument());
                wnd.DataContext = source;

                WindowManager.ShowDialog(wnd);
            }
            catch (Exception ex)
            {
                // The exception goes to the log, while the user sees only a short message that
                // points to the log file.
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(ShowAuditTrailDialog)), "Could not open audit trail dialog.", ex);
                MessageBox.Show("Could not open audit trail. Check log file for details.", null, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

/*
 * Window that shows an audit trail; it closes from its Close button or as soon as it is minimized,
 * and answers the Help command by opening context help topic 8000.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace metadataviewer.dialogs
{
    /// <summary>
    /// Interaktionslogik für AuditTrailDialog.xaml
    /// </summary>
    public partial class AuditTrailDialog : Window
    {
        public AuditTrailDialog() 
        {
            InitializeComponent();
        }

        void OnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing counts as dismissing the dialog, so it never stays open in the minimized
            // state.
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.Close();
                return;
            }
        }

        void Help_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(8000);
        }
    }
}

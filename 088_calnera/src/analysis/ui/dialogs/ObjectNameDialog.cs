/*
 * Edits an object name pattern in a wizard-style dialog, read and written through Pattern. The
 * info panel is hidden, the button panel's finish and cancel buttons become the form's accept and
 * cancel buttons, and F1 is handled by showing context help.
 */
using System;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.analysis.ui.dialogs
{
    internal partial class ObjectNameDialog : WizardDialog
    {

        public ObjectNameDialog()
        {
            InitializeComponent();

            InfoPanel.Visible = false;
            CancelButton = ButtonPanel.CancelButton;
            AcceptButton = ButtonPanel.FinishButton;
            // Giving the finish button a DialogResult of OK makes clicking it close a modal
            // showing with OK, so the caller can test the result before reading Pattern.
            AcceptButton.DialogResult = DialogResult.OK;
        }

        public String Pattern
        {
            get { return m_textBox.Text; }
            set { m_textBox.Text = value; }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(1018);
            hevent.Handled = true;
        }
    }
}

/*
 * Lets the user rename a pipeline operation with a single text part that starts with the
 * operation's current name; the caller reads the text back through NewName. Each time the part
 * validates, the handler checks the text against the operation's pipeline and sets an error status
 * on the part for a blank name or one already used by another operation, ignoring case.
 */
using calnera.analysis.core;
using BrowserControls;
using BrowserControls.Dialogs;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysis.ui.dialogs
{
    internal class RenameOperationDialog : StatusDialog
    {
        private TextBoxDialogPart m_namePart;
        private OperationAdapter m_operationAdapter;

        public RenameOperationDialog(OperationAdapter operationAdapter)
        {
            m_operationAdapter = operationAdapter;

            m_namePart = new TextBoxDialogPart();
            m_namePart.Name = "New Name";
            m_namePart.Text = operationAdapter.Name;
            // The handler only sets a status on the part and never sets e.Cancel, so the event is
            // not cancelled by these checks.
            m_namePart.Validating += new CancelEventHandler(OnValidating);

            Text = "Rename Operation";
            AddPart(m_namePart);
            InfoPanel.Visible = false;
            FinishButtonText = "&Rename";

            CreatePartControls();
            ClientSize = new System.Drawing.Size(320, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ButtonPanel.FinishButton;
        }

        public String NewName
        {
            get { return m_namePart.Text; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Focus is set after the base OnShown runs, once the form is on screen, so typing goes
            // straight into the name box.
            m_namePart.TextBox.Focus();
        }

        private void OnValidating(object sender, CancelEventArgs e)
        {
            String sNewName = m_namePart.Text;

            // check for empty string
            if (String.IsNullOrWhiteSpace(sNewName))
            {
                m_namePart.UpdateStatus(Status.Error("The specified name contains no valid characters."));
                // Returning here means a blank name reports only this error and skips the pipeline
                // search.
                return;
            }

            // check for unique name
            var item = m_operationAdapter.Pipeline.Items.FirstOrDefault(op => op != m_operationAdapter &&
                       String.Equals(sNewName, op.Name, StringComparison.OrdinalIgnoreCase));
            // The operation being renamed is excluded by reference, so keeping its name or
            // changing only case, e.g. "Blur" to "blur", passes, while another operation named
            // "BLUR" makes item non-null.
            if(item != null)
            {
                m_namePart.UpdateStatus(Status.Error("This operation name is in use."));
                return;
            }

            // no error
            m_namePart.UpdateStatus(null);
        }
    }
}

/*
 * Asks for one new object name in a one-line form. Callers preset and read back ObjectName, which
 * maps straight to the text box, and the help request opens topic 5023.
 */
using BrowserControls;
using BrowserControls.Dialogs;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    [DesignerCategory("Generic")]
    class RenameObjectsDialog : StatusDialog
    {
        TextBoxDialogPart m_namePart;

        public RenameObjectsDialog()
        {
            m_namePart = new TextBoxDialogPart();
            m_namePart.Name = "Name:";

            AddPart(m_namePart);
            CreatePartControls();

            Text = "Rename Objects";
            // The client area is scaled first, so MinimumSize can copy the resulting outer size.
            ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(400, 100));
            MinimumSize = this.Size;
            InfoPanel.Visible = false;
            StartPosition = FormStartPosition.CenterParent;
            FinishButtonText = "OK";
        }

        public string ObjectName
        {
            get { return m_namePart.Text; }
            set { m_namePart.Text = value; }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5023);
            hevent.Handled = true;
        }
    }
}

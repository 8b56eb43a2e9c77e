/*
 * Dialog with a single name text box whose value is exposed as FeatureName, to be set before
 * ShowDialog and read afterwards.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.featureeditors
{
    [DesignerCategory("Generic")]
    class RenameDialog : StatusDialog
    {
        /// <summary>
        /// Protected so subclasses can reach the name part directly.
        /// </summary>
        protected TextBoxDialogPart m_namePart;

        public RenameDialog()
        {
            m_namePart = new TextBoxDialogPart() { Name = "Name:" };

            AddPart(m_namePart);

            CreatePartControls();
            // The inherited status info panel is hidden, so only the name part is shown.
            InfoPanel.Visible = false;




            Text = "Rename Feature";
            MinimumSize = new Size(500, 260);
            Size = new Size(500, 260);
            StartPosition = FormStartPosition.CenterParent;


        }

        public string FeatureName
        {
            get => m_namePart.Text;
            set => m_namePart.Text = value;
        }
    }
}

/*
 * Builds a three-part form that asks for a group name and whether to add tags from child objects
 * and from the active filter. Each of these is exposed as a property that reads or writes the part
 * control directly. Callers set ObjectName, AddChildTags, AddActiveTags and HasActiveTags before
 * showing the dialog and read them back afterwards. The HasActiveTags flag is the only value the
 * dialog keeps itself.
 */
using BrowserControls;
using BrowserControls.Dialogs;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    [DesignerCategory("Generic")]
    class GroupObjectsDialog : StatusDialog
    {
        TextBoxDialogPart m_namePart;
        CheckBoxDialogPart m_activeTags;
        CheckBoxDialogPart m_childTags;

        public GroupObjectsDialog()
        {
            // The flag starts true, so the HasActiveTags setter only touches the check box when a
            // caller changes it; setting true on a fresh dialog does nothing.
            m_hasActiveTags = true;

            m_namePart = new TextBoxDialogPart();
            m_namePart.Name = "Name";
            m_namePart.Text = "New Group";

            m_childTags = new CheckBoxDialogPart();
            m_childTags.Name = "Tags";
            m_childTags.Text = "Add tags from children";
            m_childTags.SeparateLabel = true;

            m_activeTags = new CheckBoxDialogPart();
            m_activeTags.Name = string.Empty;
            m_activeTags.Text = "Add active filter tags";
            m_activeTags.SeparateLabel = true;

            // The parts are added in the order name, child tags, active tags, and
            // CreatePartControls runs only after all three are in.
            AddPart(m_namePart);
            AddPart(m_childTags);
            AddPart(m_activeTags);
            CreatePartControls();

            InfoPanel.Visible = false;

            Text = "Create Group";
            ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(400, 160));
            // MinimumSize copies the outer window size after the scaled client size is applied, so
            // the form cannot shrink below its starting layout.
            MinimumSize = this.Size;
            StartPosition = FormStartPosition.CenterParent;

            AcceptButton = ButtonPanel.FinishButton;
        }

        bool m_hasActiveTags;

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5019);
            hevent.Handled = true;
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            // The base handler runs first, so focus moves to the name box once the form is shown
            // and the user can type at once.
            m_namePart.TextBox.Focus();
        }

        public string ObjectName
        {
            get { return m_namePart.Text; }
            set { m_namePart.Text = value; }
        }

        public bool AddActiveTags
        {
            get { return m_activeTags.Checked; }
            set { m_activeTags.Checked = value; }
        }

        public bool HasActiveTags
        {
            get { return m_hasActiveTags; }
            set
            {
                // The guard skips writes that change nothing. A change enables or disables the
                // active-filter check box but leaves its Checked value as it is, so AddActiveTags
                // can still read true while the box is disabled.
                if (m_hasActiveTags != value)
                {
                    m_hasActiveTags = value;
                    m_activeTags.Enabled = value;
                }
            }
        }

        public bool AddChildTags
        {
            get { return m_childTags.Checked; }
            set { m_childTags.Checked = value; }
        }
    }
}

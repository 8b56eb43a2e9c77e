using System.Windows.Forms;


using BrowserControls;
using BrowserControls.Dialogs;


namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// ToString supplies the text shown in the combo box and matched by autocomplete.
    /// </summary>
    class GroupReference
    {
        public long Id;
        public string Name = null!;

        override public string ToString() { return this.Name; }
    }

    class AddRemoveGroupDialog: StatusDialog
    {
        protected ComboBoxDialogPart    m_groupPart;

        protected AddRemoveGroupDialog() {
            m_groupPart     = new ComboBoxDialogPart();
            m_groupPart.Name = "Group:";
            AddPart(m_groupPart);

            // Parts must be added before CreatePartControls builds their controls.
            CreatePartControls();

            Text            = "Add Objects to Group";

            InfoPanel.Visible = false;
            // Finish stays disabled until validation reports a selected group.
            ButtonPanel.FinishButton.Enabled = false;

            Size            = ApplyAutoScaleDimensions(new System.Drawing.Size(400, 140));
            MinimumSize     = Size;
            StartPosition   = FormStartPosition.CenterParent;
            AcceptButton    = ButtonPanel.FinishButton;
        }

        public long GetGroupID() {
            // Returns 0 when no valid group is selected.
            return (m_groupPart.ComboBox.SelectedItem is GroupReference groupRef) ? groupRef.Id : 0;
        }

        protected void InitGroups(GroupReference[] groupReferences) {
            m_groupPart.ComboBox.Items.AddRange(groupReferences);
            m_groupPart.ComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
            m_groupPart.ComboBox.AutoCompleteMode   = AutoCompleteMode.SuggestAppend;
            // The handler is attached only once groups are filled in, so an empty combo is never
            // validated.
            m_groupPart.Validating += On_groupPart_Validating;
        }

        protected void On_groupPart_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            if (m_groupPart.ComboBox.SelectedItem == null) {
                m_groupPart.UpdateStatus(Status.Error("Select a group"));
            }
            else {
                m_groupPart.UpdateStatus(null);
            }
        }
    }

    class AddToGroupDialog: AddRemoveGroupDialog
    {
        public AddToGroupDialog(GroupReference[] groupReferences) {
            InitGroups(groupReferences);
            Text = "Add Objects to Group";
            ButtonPanel.FinishButton.Text = "Add to Group";
        }

        protected override void OnHelpRequested(HelpEventArgs hevent) {
            ContextHelpProvider.ShowHelp(5011);
            hevent.Handled = true;
        }
    }

    class RemoveFromGroupDialog: AddRemoveGroupDialog
    {
        public RemoveFromGroupDialog(GroupReference[] groupReferences) {
            InitGroups(groupReferences);
            Text = "Remove Objects from Group";
            ButtonPanel.FinishButton.Text = "Remove from Group";
        }

        protected override void OnHelpRequested(HelpEventArgs hevent) {
            ContextHelpProvider.ShowHelp(5021);
            hevent.Handled = true;
        }
    }
}

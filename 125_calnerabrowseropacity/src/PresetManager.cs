/*
 * Dialog for renaming and deleting custom presets held by an IOpacityPresetProvider. The list box
 * is rebuilt from the provider after each change. Selecting an entry enables the name box and the
 * Save and Delete buttons, and clearing the selection disables and empties them.
 */
using static calnera.Browser;
using BrowserControls;
using System;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.browser.opacity
{
    internal partial class PresetManager : Form
    {
        IOpacityPresetProvider m_presetProvider;

        public PresetManager(IOpacityPresetProvider presetProvider)
        {
            m_presetProvider = presetProvider;
            InitializeComponent();

            // Filled at once, so the dialog opens showing the provider's custom presets; default
            // presets are not listed.
            PopulatePresetList();
        }

        void PopulatePresetList()
        {
            // Clearing first keeps repeated rebuilds after a save or delete from duplicating
            // entries.
            lbPresets.Items.Clear();
            
            foreach (var v in m_presetProvider.CustomPresets)
            {
                lbPresets.Items.Add(new ListBoxPresetItem(v));
            }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            // The confirmation comes before the selection check; Delete is enabled only while an
            // entry is selected.
            DialogResult result = MessageBox.Show(this, "Are you sure you want to delete this preset? This cannot be undone.", Product.GetApplicationName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.No)
                return;

            ListBoxPresetItem selectedItem = lbPresets.SelectedItem as ListBoxPresetItem;

            if (selectedItem == null)
                return;

            m_presetProvider.DeleteCustomPreset(selectedItem.Preset);
            
            PopulatePresetList();

            // The rebuilt list has no selection, so the editing controls are reset to match it.
            bSave.Enabled = false;
            bDelete.Enabled = false;
            tbName.Enabled = false;
            tbName.Text = "";
        }

        private void lbPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbPresets.SelectedIndex == -1)
            {
                bSave.Enabled = false;
                bDelete.Enabled = false;
                tbName.Enabled = false;
                tbName.Text = "";
            }
            else
            {
                bSave.Enabled = true;
                bDelete.Enabled = true;
                tbName.Enabled = true;
                tbName.Text = lbPresets.SelectedItem.ToString();
            }
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            ListBoxPresetItem selectedItem = lbPresets.SelectedItem as ListBoxPresetItem;
            
            if (selectedItem == null)
                return;

            // Renames the preset object in place and hands it back to the provider with its Id
            // unchanged.
            selectedItem.Preset.Name = tbName.Text;
            m_presetProvider.AddCustomPreset(selectedItem.Preset);

            // The same preset is reselected by Id after the rebuild, wherever it now sorts.
            PopulatePresetList();
            // Setting SelectedIndex raises SelectedIndexChanged, which refills the name box and
            // enables the buttons again; with no match the list stays unselected.
            for (int i = 0; i < lbPresets.Items.Count; i++)
            {
                ListBoxPresetItem item = lbPresets.Items[i] as ListBoxPresetItem;
                if (item != null && Equals(item.Preset.Id, selectedItem.Preset.Id))
                {
                    lbPresets.SelectedIndex = i;
                    break;
                }
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(HelpIDs.OpacityPanel);
            hevent.Handled = true;
        }
    }
}

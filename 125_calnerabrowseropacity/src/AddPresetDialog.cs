/*
 * Asks for a preset name, listing the existing custom preset names in the drop-down and showing a
 * red warning when the typed name matches one of them; callers read PresetName after the dialog
 * returns OK.
 */
using BrowserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.browser.opacity
{
    internal partial class AddPresetDialog : Form
    {
        IEnumerable<AtfPreset> m_customPresets;

        public string PresetName
        {
            get { return cbName.Text; }
        }

        public AddPresetDialog(string defaultText, IEnumerable<AtfPreset> customPresets)
        {
            InitializeComponent();
            m_customPresets = customPresets;

            // InitializeComponent has already wired TextChanged, so changing the text here also
            // sets the Add button and the warning for the default name.
            cbName.Text = defaultText;
            cbName.Items.AddRange(customPresets.Select(p => p.Name).ToArray());
        }

        private void cbName_TextChanged(object sender, EventArgs e)
        {
            // An empty name disables Add, which also stops the Enter key from accepting the
            // dialog.
            bAdd.Enabled = cbName.Text != "";
            lWarning.Visible = m_customPresets.Any(p => p.Name == cbName.Text);
        }

        private void AddPresetDialog_Activated(object sender, EventArgs e)
        {
            cbName.SelectAll();
            cbName.Focus();
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(HelpIDs.OpacityPanel);
            hevent.Handled = true;
        }
    }
}

/*
 * Collects one or more OBJ file paths and the import options: the unit of the surface coordinates,
 * whether they are relative to the center, and whether to scale the surfaces to fit the dataset.
 * The starting folder comes from Browser.LocationService under PathIdentifier, and the folder of
 * the chosen path is stored back there when Finish is clicked. Callers read the choices through
 * the public properties.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.eveviewer.palettes
{
    [DesignerCategory("Generic")]
    class ImportObjFileDialog : StatusDialog
    {
        #region data

        private OpenFileDialogPart m_openPart;
        private ComboBoxDialogPart m_unitSelection;
        private CheckBoxDialogPart m_relativeToCenter;
        private CheckBoxDialogPart m_scaleToDatasetPart;

        /// <summary>
        /// Key under which the last import folder is remembered between uses of the dialog.
        /// </summary>
        private static string PathIdentifier = "calnera.browser.meshimportsource";

        #endregion

        #region properties

        public string[] FileNames
        {
            get { return m_openPart.FileDialog.FileNames; }
        }

        public int Unit
        {
            // Index into the unit list, from 0 for pm to 6 for km; the default, 2, is um.
            get { return m_unitSelection.ComboBox.SelectedIndex; }
        }

        public bool RelativeToCenter
        {
            get { return m_relativeToCenter.Checked; }
        }

        public bool ScaleToFitVolume
        {
            get { return m_scaleToDatasetPart.Checked; }
        }
        #endregion

        public ImportObjFileDialog()
        {
            // Without a remembered folder, the working path resolved from an empty string is used
            // instead.
            string path = Browser.LocationService.GetLastKnownPath(PathIdentifier)
                       ?? Browser.LocationService.ResolveWorkingPath(string.Empty);

            m_openPart = new OpenFileDialogPart();
            m_openPart.Name = "Filename:";

            m_openPart.FileDialog.InitialDirectory = path;
            m_openPart.FileDialog.Filter = "OBJ Files (*.obj)|*.obj";
            ((OpenFileDialog)m_openPart.FileDialog).Multiselect = true;

            m_unitSelection = new ComboBoxDialogPart();
            m_unitSelection.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_unitSelection.ComboBox.Items.AddRange(new object[] { "pm", "nm", "um", "mm", "cm", "m", "km" });
            m_unitSelection.ComboBox.SelectedIndex = 2; // um
            m_unitSelection.Name = "Surface space unit:";

            m_relativeToCenter = new CheckBoxDialogPart();
            m_relativeToCenter.Text = "Surface coordinates relative to center";

            m_scaleToDatasetPart = new CheckBoxDialogPart();
            m_scaleToDatasetPart.Text = "Scale surface(s) to fit dataset";
            m_scaleToDatasetPart.CheckBox.CheckedChanged += scaleToDataset_CheckedChanged;

            // Called before the parts are added, so the unit and centering parts start in a state
            // that matches the scale option.
            SetEnablement();

            this.AddPart(m_openPart);
            this.AddPart(m_scaleToDatasetPart);
            this.AddPart(m_unitSelection);
            this.AddPart(m_relativeToCenter);

            this.CreatePartControls();

            // Defaults are set after CreatePartControls, so the created controls show an empty
            // path and both options cleared.
            m_openPart.Path = string.Empty;
            m_relativeToCenter.Checked = false;
            m_scaleToDatasetPart.Checked = false;

            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Text = "Import Surface(s)";
            this.InfoHeader = "Specify import parameters.";
            this.FinishButtonText = "Import";
            ButtonPanel.FinishButton.Enabled = false;
            FinishClicked += ImportObjFileDialog_FinishClicked;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(BrowserControls.FusionvHelpPages.EveImportObj);
            hevent.Handled = true;	// must be set to handle help!
        }

        private void SetEnablement()
        {
            // Scaling to fit the dataset replaces the unit and centering choices, so both are
            // disabled while it is checked.
            m_unitSelection.Enabled = !m_scaleToDatasetPart.Checked;
            m_relativeToCenter.Enabled = !m_scaleToDatasetPart.Checked;
        }

        private void scaleToDataset_CheckedChanged(object sender, EventArgs e)
        {
            SetEnablement();
        }

        private void ImportObjFileDialog_FinishClicked(object sender, EventArgs e)
        {
            // Only the folder of the chosen path is remembered, so the next dialog opens in it.
            Browser.LocationService.SetKnownPath(PathIdentifier, System.IO.Path.GetDirectoryName(m_openPart.Path));
        }
    }
}

/*
 * Asks where an image processing operation stores its output: a radio group chooses a temporary or
 * a new document, and a save-file part holds the new document's path. The change handler enables
 * the file part only while the New Document option is selected. Callers read SelectedOption and
 * FileName afterwards, and may narrow the file filter through the shared VoxelResultDialog helper.
 */
using calnera.analysis.core;
using BrowserControls;
using BrowserControls.Dialogs;
using TeltaTec.Resources;
using System;
using System.Windows.Forms;

namespace calnera.analysis.ui.dialogs
{
    internal class VoxelOperationDialog : StatusDialog
    {
        /// <summary>
        /// These values are indices into the radio group and must match the order of the labels
        /// given in AddDialogParts.
        /// </summary>
        public const int OptionTempFile = 0;
        public const int OptionNewFile = 1;

        private RadioGroupDialogPart m_optionsPart;
        private SaveFileDialogPart m_filePart;

        public VoxelOperationDialog()
        {
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            AddDialogParts();

            ActivePanel.Header = "Specify how to store the output of the image processing operation.";
            ActivePanel.DefaultMessage = "Use a Temporary Document to discard the image data when closing the pipline. Use a New Document to keep the image data.";
            FinishButtonText = "OK";

            CreatePartControls();
            ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(550, 200), new System.Drawing.SizeF(6F, 13F));
        }

        private void AddDialogParts()
        {
            m_optionsPart = new RadioGroupDialogPart(new String[] { "Temporary Document", "New Document" });
            m_filePart = new SaveFileDialogPart();

            m_optionsPart.Name = "Save as:";
            m_optionsPart.SelectedIndexChanged += new EventHandler(handleOptionChanged);
            // The handler is attached before the default index of 1 (New Document) is set.
            m_optionsPart.SelectedIndex = 1;

            m_filePart.Name = "Filename:";
            m_filePart.FileDialog.Filter = Strings.sis_or_czi_fileformat_filter + "|" +
                    Strings.all_fileformat_filter;

            AddPart(m_optionsPart);
            AddPart(m_filePart);
        }

        public int SelectedOption
        {
            get { return m_optionsPart.SelectedIndex; }
            // Unlike VoxelResultDialog, this setter checks the radio button at the given index
            // instead of assigning SelectedIndex.
            set { m_optionsPart.Buttons[value].Checked = true; }
        }

        public String FileName
        {
            get { return m_filePart.Path; }
            // A null path is stored as an empty string.
            set { m_filePart.Path = value ?? String.Empty; }
        }

        public void SetAvailableFileFormats(string[] formats)
        {
            // Uses the static helper on VoxelResultDialog, which may replace the sis-or-czi filter
            // with a czi-only or sis-only one.
            VoxelResultDialog.SetAvailableFileFormats(m_filePart, formats);
        }

        private void handleOptionChanged(Object sender, EventArgs e)
        {
            m_filePart.Enabled = SelectedOption == OptionNewFile;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(1019);
            hevent.Handled = true;
        }
    }
}

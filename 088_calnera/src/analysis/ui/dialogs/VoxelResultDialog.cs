/*
 * Lets the user choose where the result of an image processing operation is stored: a temporary
 * document, a new document, a new image set, new channels, or replacing the original.
 * OpenDialogForVoxelResultOperation fills the dialog from a VoxelResultOperation, maps its mode to
 * a radio index, and disables options that the source document's image container does not allow.
 * It then shows the dialog modally and, on OK, writes the chosen mode and any path or image set
 * name back. The option handler enables the name and file parts only for their own option, and the
 * name check warns about image set names that already exist.
 */
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.browser;
using calnera.browser.labelprovider;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
using static calnera.BrowserUI;
using calnera.ImageAbstraction;
using BrowserControls;
// using BrowserControls.BasicControls; (no such namespace; nothing of it is used here)
using BrowserControls.Dialogs;
using TeltaTec.Resources;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.analysis.ui.dialogs
{
    public class VoxelResultDialog : StatusDialog
    {
        /// <summary>
        /// Radio indices; they must follow the label order in AddDialogParts.
        /// </summary>
        public const int OptionTempFile = 0;
        public const int OptionNewFile = 1;
        public const int OptionNewScope = 2;
        public const int OptionNewChannels = 3;
        public const int OptionReplace = 4;

        protected RadioGroupDialogPart m_optionsPart;
        protected TextBoxDialogPart m_newScopePart;
        protected SaveFileDialogPart m_filePart;
        /// <summary>
        /// Stays null until InitExistingScopes runs, and validateNewScope skips its check while it
        /// is null.
        /// </summary>
        protected ScopeDescriptor[] m_existingScopes;


        public VoxelResultDialog()
        {
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            AddDialogParts();

            ActivePanel.Header = "Specify how to store the result of image processing operations.";
            ActivePanel.DefaultMessage = "Use a Temporary Document to discard the image data when closing the pipline. Use New Document, New Image Set, New Channel(s) or Replace Original to keep the image data.";
            FinishButtonText = "OK";

            CreatePartControls();
            ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(650, 230), new System.Drawing.SizeF(6F, 13F));
        }

        private void AddDialogParts()
        {
            m_optionsPart = new RadioGroupDialogPart(new String[] { "Temporary Document", "New Document", "New Image Set", "New Channel(s)", "Replace Original" });
            m_newScopePart = new TextBoxDialogPart();
            m_filePart = new SaveFileDialogPart();

            m_optionsPart.Name = "Save as:";
            m_optionsPart.SelectedIndexChanged += new EventHandler(handleOptionChanged);
            // The handler is attached before the default index of 1 (New Document) is set.
            m_optionsPart.SelectedIndex = 1;

            m_newScopePart.Name = "Image Set Name:";
            // The name check only informs: a duplicate gets an info status, and the name is not
            // rejected.
            m_newScopePart.Validating += new CancelEventHandler(validateNewScope);

            m_filePart.Name = "File Name:";
            m_filePart.FileDialog.Filter = Strings.sis_or_czi_fileformat_filter + "|" +
                    Strings.all_fileformat_filter;

            AddPart(m_optionsPart);
            AddPart(m_newScopePart);
            AddPart(m_filePart);
        }

        public int SelectedOption
        {
            get { return m_optionsPart.SelectedIndex; }
            set { m_optionsPart.SelectedIndex = value; }
        }

        public String NewScopeName
        {
            get { return m_newScopePart.Text; }
            set { m_newScopePart.Text = value ?? String.Empty; }
        }

        public String FileName
        {
            get { return m_filePart.Path; }
            set { m_filePart.Path = value ?? String.Empty; }
        }

        public static void OpenDialogForVoxelResultOperation(VoxelResultOperation operation, Experiment experiment)
        {
            using (VoxelResultDialog dialog = new VoxelResultDialog())
            {
                dialog.Text = operation.Name;

                // fill in initial values for the dialog
                var scopeName = operation.OutputImageSetName;
                if (string.IsNullOrEmpty(scopeName))
                    scopeName = "Analysis";

                var path = operation.OutputFilePath;
                if (String.IsNullOrEmpty(path))
                    path = StorageFactory.CreateUniqueVoxelStorageFilename(operation.Adapter, null, experiment.SourceDocument);

                dialog.NewScopeName = scopeName;
                dialog.FileName = path;

                dialog.SetAvailableFileFormats(StorageFactory.DetermineSupportedImageFormats(
                    operation.GetPrimaryOutputPort().Extent));

                // select correct radio button
                switch (operation.Mode)
                {
                    // Any mode not listed here keeps the default index of 1, New Document.
                    case VoxelResultMode.TempDocument:
                        dialog.SelectedOption = OptionTempFile;
                        break;

                    case VoxelResultMode.NewDocument:
                        dialog.SelectedOption = OptionNewFile;
                        break;

                    case VoxelResultMode.NewImageSet:
                        dialog.SelectedOption = OptionNewScope;
                        break;

                    case VoxelResultMode.Replace:
                        dialog.SelectedOption = OptionReplace;
                        break;

                    case VoxelResultMode.NewChannels:
                        dialog.SelectedOption = OptionNewChannels;
                        break;
                }

                // This runs after the mode is selected, so if the preselected option is one the
                // document disallows, it is unselected instead of staying chosen.
                dialog.InitExistingScopes(experiment.SourceDocument);

                // display dialog
                if (WindowManager.showDialog(dialog) == DialogResult.OK)
                {
                    // Only OK writes back. Each case stores only the value its option uses, so
                    // choosing New Image Set, for example, leaves OutputFilePath as it was.
                    switch (dialog.SelectedOption)
                    {
                        case OptionTempFile:
                            operation.Mode = VoxelResultMode.TempDocument;
                            operation.OutputFilePath = null; // reset output file when going to preview
                            break;

                        case OptionNewFile:
                            operation.Mode = VoxelResultMode.NewDocument;
                            operation.OutputFilePath = dialog.FileName;
                            break;

                        case OptionNewScope:
                            operation.Mode = VoxelResultMode.NewImageSet;
                            operation.OutputImageSetName = dialog.NewScopeName;
                            break;

                        case OptionReplace:
                            operation.Mode = VoxelResultMode.Replace;
                            // Replace and New Channels use neither a path nor an image set name.
                            break;

                        case OptionNewChannels:
                            operation.Mode = VoxelResultMode.NewChannels;
                            break;
                    }
                }
            }
        }

        public void InitExistingScopes(Document document)
        {
            // With no document, the scope list is empty rather than null, so the name check still
            // runs. No option is disabled.
            if (document == null)
            {
                m_existingScopes = Array.Empty<ScopeDescriptor>();
                return;
            }

            // Each option that changes the container is disabled when the container disallows that
            // change: SizeC for New Channels, SizeS for New Image Set, and ImageData for Replace.
            if (!document.ImageContainer.IsModificationAllowed(Modifications.SizeC))
                m_optionsPart.Buttons[OptionNewChannels].Enabled = false;

            if (!document.ImageContainer.IsModificationAllowed(Modifications.SizeS))
                m_optionsPart.Buttons[OptionNewScope].Enabled = false;

            if (!document.ImageContainer.IsModificationAllowed(Modifications.ImageData))
                m_optionsPart.Buttons[OptionReplace].Enabled = false;

            // If the preselected option was just disabled, the selection is cleared to -1. For
            // example, mode Replace on a container that disallows ImageData ends with nothing
            // selected.
            if (SelectedOption != -1 && !m_optionsPart.Buttons[SelectedOption].Enabled)
                m_optionsPart.SelectedIndex = -1;

            m_existingScopes = ScopeLabelProvider.GetAllScopeDescriptors(document, true);
        }

        public void SetAvailableFileFormats(string[] formats)
        {
            SetAvailableFileFormats(m_filePart, formats);
        }

        public static void SetAvailableFileFormats(SaveFileDialogPart filePart, string[] formats)
        {
            // A null list leaves the filter set in AddDialogParts.
            if (formats == null)
                return;

            // either czi, either sis is supported, never both
            var czi = Array.Exists(formats, (f) => { return String.Equals("czi", f); });
            var sis = Array.Exists(formats, (f) => { return String.Equals("sis", f); });
            // When both formats are present, the combined sis-or-czi filter from AddDialogParts is
            // kept.
            if (czi && sis)
                return;

            // The match is exact and case-sensitive. {"czi","tiff"} gives the czi filter, while
            // {"tiff"}, {"CZI"} or an empty array all give the sis filter.
            if (czi)
            {
                filePart.FileDialog.Filter = Strings.czi_fileformat_filter + "|" +
                                        Strings.all_fileformat_filter;
            }
            else
            {
                filePart.FileDialog.Filter = Strings.sis_fileformat_filter + "|" +
                                    Strings.all_fileformat_filter;
            }
        }

        private void handleOptionChanged(Object sender, EventArgs e)
        {
            m_newScopePart.Enabled = SelectedOption == OptionNewScope;
            m_filePart.Enabled = SelectedOption == OptionNewFile;
            // Finish stays disabled while no option is selected, which can happen after
            // InitExistingScopes clears the selection.
            ButtonPanel.FinishButton.Enabled = SelectedOption != -1;
        }

        private void validateNewScope(object sender, CancelEventArgs e)
        {
            // m_existingScopes is null for non image processing dialogs
            if (m_existingScopes == null)
                return;

            var name = m_newScopePart.Text;
            foreach (var key in m_existingScopes)
            {
                // The names are compared exactly and case-sensitively, so "analysis" does not
                // trigger the warning for an existing "Analysis".
                if (key.ScopeName == name)
                {
                    string warning = String.Format("An image set with the name '{0}' already exists. A new image set with the same name will be created.", name);
                    m_newScopePart.UpdateStatus(Status.Info(warning));
                    return;
                }
            }

            // No existing scope matched, so any earlier warning on the part is replaced by a null
            // status.
            m_newScopePart.UpdateStatus(null);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // The same help id as VoxelOperationDialog is passed here.
            ContextHelpProvider.ShowHelp(1019);
            hevent.Handled = true;
        }
    }
}

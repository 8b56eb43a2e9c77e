/*
 * Holds a file path as a string property and keeps an error on ValueAsString that reflects the
 * path's state. In export mode the built-in checks only require a non-empty path. In import mode
 * the file must also exist. An optional validator runs last. The command picks one of three
 * dialogs based on IsExport and on whether Filter exactly equals ExcelFilter, then writes the
 * chosen path back through ValueAsString. Changing IsExport or Validator revalidates at once.
 */
using System.Windows.Input;

using ExcelExport.Exporter;
using calnera.browser;
using calnera.browser.ui;
using calnera.browser.runtime;

using ExcelExportUI;

using Vision.Wpf.Controls;
using System.IO;
using System;
using System.Windows.Forms;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Model for a string property.
    /// </summary>
    public class FilePropertyModel : StringPropertyModel
    {
        /// <summary>
        /// OpenFileDialog_Execute compares Filter to this exact string to choose the Excel export
        /// dialog. Any other filter string, even one with the same entries in a different order,
        /// gets a plain SaveFileDialog.
        /// </summary>
        public static readonly string ExcelFilter = ExcelXmlExporter.FileTypeFilter
            + "|Comma-separated values (*.csv)|*.csv"
            + "|Text (tab-separated) (*.txt)|*.txt";

        /// <summary>
        /// Read only in the Excel export branch, where it becomes the dialog's SourceDocument.
        /// </summary>
        Document m_document;
        public FilePropertyModel()
        {
            OpenFileDialogCommand = RelayCommand.Create(OpenFileDialog_Execute);
            // Validating here gives the new model an error state that matches its initial value
            // right away. With an empty value, that error is "File not specified.".
            ValidateValue();
        }

        /// <summary>
        /// Gets a command that opens a file dialog.
        /// </summary>
        public ICommand OpenFileDialogCommand { get; }

        /// <summary>
        /// Defaults to export mode, where a path to a file that does not exist yet is accepted.
        /// </summary>
        bool m_isExport = true;
        /// <summary>
        /// Gets or sets a boolean value indicating whether the value shall be validated as file to read
        /// (= false) or a file to write (= true).
        /// </summary>
        public bool IsExport
        {
            get { return m_isExport; }
            set
            {
                if (value == m_isExport) { return; }
                m_isExport = value;

                OnPropertyChanged(nameof(IsExport));

                // Switching to import mode adds the existence check, so the current path must be
                // checked again immediately.
                ValidateValue();
            }
        }

        string m_filter = string.Empty;
        /// <summary>
        /// Gets or a string filter that is forwarded to the file dialog.
        /// </summary>
        public string Filter
        {
            get { return m_filter; }
            set { SetProperty(ref m_filter, value); }
        }

        string m_initialDir;
        /// <summary>
        /// Gets or sets the initial directory of taht file dialog.
        /// </summary>
        public string InitialDirectory
        {
            get { return m_initialDir; }
            set { SetProperty(ref m_initialDir, value); }
        }

        string m_title = string.Empty;
        /// <summary>
        /// Gets or sets the title of the file dialog.
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set { SetProperty(ref m_title, value); }
        }

        /// <summary>
        /// Used only when the Excel dialog has to generate a target name because the current value
        /// is empty.
        /// </summary>
        string m_defaultPostfix = string.Empty;
        /// <summary>
        /// Gets or sets the default postfix to use when saving a file.
        /// </summary>
        public string DefaultPostfix
        {
            get { return m_defaultPostfix; }
            set { SetProperty(ref m_defaultPostfix, value); }
        }

        public Document Document
        {
            get { return m_document; }
            set
            {
                if (value == m_document) { return; }
                m_document = value;

                OnPropertyChanged(nameof(Document));
            }
        }

        IPropertyValidator<FilePropertyModel> m_validator;
        /// <summary>
        /// Gets or sets a validator used to check the current value.
        /// </summary>
        public IPropertyValidator<FilePropertyModel> Validator
        {
            get { return m_validator; }
            set
            {
                if(value == m_validator) { return; }
                m_validator = value;

                OnPropertyChanged(nameof(Validator));
                // Revalidates against the new validator. Setting null removes the custom check and
                // leaves only the built-in ones.
                ValidateValue();
            }
        }

        /// <inheritdoc/>
        protected override void ValidateValue()
        {
            // The checks run in order and the first failure returns, so the key carries at most
            // one message. For example, in import mode a missing file reports "File not found."
            // and the validator is never asked.
            if (string.IsNullOrEmpty(ValueAsString))
            {
                SetError(nameof(ValueAsString), "File not specified.");
                return;
            }

            if (!IsExport && !File.Exists(ValueAsString))
            {
                SetError(nameof(ValueAsString), "File not found.");
                return;
            }

            // The validator only runs once the path is non-empty and, for import, exists. Its own
            // message becomes the error text.
            if (Validator != null && !Validator.IsValid(this, out var message))
            {
                SetError(nameof(ValueAsString), message);
                return;
            }

            ClearErrors(nameof(ValueAsString));
        }

        private void OpenFileDialog_Execute()
        {
            // Any exception raised while building or showing a dialog is swallowed, and
            // ValueAsString keeps its previous value.
            try
            {
                if (IsExport)
                {
                    if (Filter == ExcelFilter)
                    {
                        using (ExcelExportDialog dlg = new ExcelExportDialog())
                        {
                            dlg.PathIdentifier = KnownPaths.Results;
                            dlg.DialogOptions = SaveDialogOption.UseIdentifier;
                            dlg.Text = "Export '" + Title + "'";
                            dlg.HeaderText = "Save '" + Title.ToLowerInvariant() + "' as file";
                            dlg.FinishButtonText = "Save";
                            dlg.SourceDocument = Document;

                            string currentTargetFile = ValueAsString;

                            // With no current path, an .xlsx target name is generated using
                            // DefaultPostfix and then passed to MakeTargetFileUnique. Otherwise
                            // the dialog starts from the existing path.
                            if (string.IsNullOrEmpty(currentTargetFile))
                            {
                                dlg.GenerateTargetFileName(".xlsx", DefaultPostfix);
                                dlg.MakeTargetFileUnique();
                            }
                            else
                            {
                                dlg.TargetFile = currentTargetFile;
                            }

                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                // The value is read back from TargetPath, not from the TargetFile
                                // that was set before the dialog opened.
                                ValueAsString = dlg.TargetPath;
                            }
                        }
                    }
                    else
                    {
                        using (var dlg = new SaveFileDialog())
                        {
                            dlg.Title = "Export '" + Title + "'";
                            dlg.Filter = Filter;
                            dlg.AutoUpgradeEnabled = true;
                            // Preselects the current path so that confirming the dialog unchanged
                            // writes the same value back.
                            dlg.FileName = ValueAsString;
                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                ValueAsString = dlg.FileName;
                            }
                        }
                    }
                }
                else
                {
                    using (var dlg = new OpenFileDialog())
                    {
                        dlg.Title = "Open '" + Title + "'";
                        dlg.Filter = Filter;
                        dlg.Multiselect = false;
                        // The dialog itself refuses files that do not exist, which matches the
                        // existence check ValidateValue applies in import mode.
                        dlg.CheckFileExists = true;
                        dlg.AutoUpgradeEnabled = true;
                        dlg.FileName = ValueAsString;
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            ValueAsString = dlg.FileName;
                        }
                    }
                }
            }
            // File access can fail due missing permissions.
            catch { }
        }
    }
}

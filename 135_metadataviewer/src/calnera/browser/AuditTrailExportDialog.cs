/*
 * Collects audit trail export options in a wizard dialog whose controls are bound to an
 * AuditTrailExportSettings instance, so user edits land directly in Settings. Every change to the
 * file name box is validated, checked for write permission and reflected in both the info panel
 * and the accept button's enabled state. On finish the target name is normalized to a .docx path.
 * Assigning Document proposes a default target name built from the document's file name and the
 * current date.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;
using static calnera.Browser;
using BrowserControls;
using metadataviewer;

namespace calnera.browser
{
    public partial class AuditTrailExportDialog : WizardDialog
    {
        private Document m_document;

        public AuditTrailExportDialog()
        {
            InitializeComponent();

            // The save-mode adapter connects the "..." button to the file name box and lists Word
            // files first in its filter.
            var fnAdapter = new BrowseFilenameAdapter(BrowseFilenameAdapterMode.Save)
            {
                BrowseButton = m_browseButton,
                FilenameTextBox = m_fileNameTextbox,
                Filter = "Word files (*.docx)|*.docx|All files (*.*)|*.*"
            };

            Settings = new AuditTrailExportSettings();
            // Binding to this instance replaces the design-time type source, so the check boxes
            // and text box read and write this object.
            auditTrailExportSettingsBindingSource.DataSource = Settings;
            ButtonPanel.FinishButton.DialogResult = DialogResult.OK;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            hevent.Handled = true;
            // Marking the event handled keeps it from being passed on for further processing.
            ContextHelpProvider.ShowHelp(8000);
        }

        protected override void OnFinishClicked(object sender, EventArgs e)
        {
            base.OnFinishClicked(sender, e);

            // Applies the same .docx rule that validation used, so the stored name is the path
            // that was checked.
            Settings.TargetFileName = FixFileName(Settings.TargetFileName);

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The extension test ignores case. For example, "Log.DOCX" stays as it is and "log.doc"
        /// becomes "log.docx". Both "log" and "log.txt" gain ".docx", giving "log.docx" and
        /// "log.txt.docx".
        /// </summary>
        private static string FixFileName(string path)
        {
            switch (Path.GetExtension(path).ToLower())
            {
                case ".docx":
                    return path;
                case ".doc":
                    return Path.ChangeExtension(path, ".docx");
                default:
                    return path + ".docx";
            }
        }

        private void OnFileNameChanged(object sender, EventArgs e)
        {
            var path = m_fileNameTextbox.Text;

            var validation = SaveFilenameValidator.Validate(path);

            var error = SaveFilenameValidator.IsError(validation);

            // A raw name that passes is validated again after normalizing, because adding or
            // swapping the extension changes which file would be written.
            if (!error)
            {
                path = FixFileName(path);
                validation = SaveFilenameValidator.Validate(path);
                error = SaveFilenameValidator.IsError(validation);
            }

            (AcceptButton as Control).Enabled = !error;

            // Messages are ranked as validation error, then missing rights, then validation
            // warning, and only the first that applies is shown.
            if (error)
            {
                MessageStyle = InfoPanelMessageStyle.Error;
                InfoMessage = SaveFilenameValidator.GetMessage(validation);
            }
            else if (!CheckPermissions(validation, path))
            {
                MessageStyle = InfoPanelMessageStyle.Error;
                InfoMessage = "You are not allowed to write to the specified location.";
                (AcceptButton as Control).Enabled = false;
            }
            else if (SaveFilenameValidator.IsWarning(validation))
            {
                MessageStyle = InfoPanelMessageStyle.Warning;
                InfoMessage = SaveFilenameValidator.GetMessage(validation);
            }
            else
            {
                MessageStyle = InfoPanelMessageStyle.Normal;
                InfoMessage = string.Empty;
            }
        }

        /// <summary>
        /// An existing file needs write rights on itself, while a new file needs create rights on
        /// its parent folder. Any exception is treated as not permitted.
        /// </summary>
        private static bool CheckPermissions(SaveFilenameValidatorResult result, string path)
        {
            try
            {
                return result == SaveFilenameValidatorResult.FileExists
                    ? DataCorePtr.AreRightsGranted(path, FileSystemRights.Write)
                    : DataCorePtr.AreRightsGranted(Path.GetDirectoryName(path), FileSystemRights.CreateFiles);
            }
            catch
            {
                return false;
            }
        }

        public AuditTrailExportSettings Settings { get; private set; }

        public Document Document
        {
            get { return m_document; }
            set
            {
                m_document = value;

                var filename = Path.GetFileNameWithoutExtension(value.getFileName());
                // The name is the document's base name plus the current date in year-day-month
                // order, always ending in .docx.
                var name = string.Format("{0} - Audit Trail {1:yyyy-dd-MM}.docx", filename, DateTime.Now);

                Settings.TargetFileName = LocationService.ResolveUniqueWorkingPath(name);
            }
        }
    }
}

/*
 * Connects a file-name text box, an optional folder text box, a browse button, an OK button and an
 * error provider into one target-path input. Assigning a text box through its property moves the
 * change listener from the old box to the new one. Every edit rebuilds the full path with
 * getFileName, validates it with SaveFilenameValidator, shows or clears the error, toggles the OK
 * button and then raises FilenameChanged. The browse button seeds the shared SaveFileDialog from
 * the current path and writes the chosen path back through setFileName.
 */
using System;
using System.Windows.Forms;

using SaveFilenameValidator = calnera.SaveFilenameValidator;
using SaveFilenameValidatorResult = calnera.SaveFilenameValidatorResult;

using calneraResources = TeltaTec.Resources.Strings;
using System.IO;
using BrowserControls;

namespace importhandler
{
    internal class TargetFileNameAdapter
    {
        /// <summary>
        /// Created once in the constructor and reused for every browse click, so a failed directory
        /// lookup leaves the previous InitialDirectory in place.
        /// </summary>
        private SaveFileDialog m_saveFileDialog = null;

        private TextBox m_fileTextbox = null;

        private TextBox m_folderTextbox = null;

        private Button m_browseButton = null;

        private ErrorProvider m_errorProvider = null;

        private Button m_okButton = null;

        public TargetFileNameAdapter()
        {
            // build our modal save dialog
            this.m_saveFileDialog = new SaveFileDialog();
            // The filter joins two resource strings with "|", so each of them must itself be a
            // valid description|pattern pair.
            this.m_saveFileDialog.Filter = calneraResources.sis_fileformat_filter + "|" + calneraResources.all_fileformat_filter;
        }

        public SaveFileDialog BrowseDialog
        {
            // Exposed so callers can adjust the dialog before the user clicks browse.
            get { return this.m_saveFileDialog; }
        }

        public TextBox FilenameTextBox
        {
            get { return this.m_fileTextbox; }
            set
            {
                // Detaching from the old box before attaching to the new one keeps the adapter
                // from validating on a box it no longer owns, or from subscribing twice when the
                // same box is assigned again.
                this.removeListener(this.m_fileTextbox);
                this.m_fileTextbox = value;
                this.addListener(this.m_fileTextbox);
            }
        }

        public TextBox FoldernameTextBox
        {
            get { return this.m_folderTextbox; }
            set
            {
                this.removeListener(this.m_folderTextbox);
                this.m_folderTextbox = value;
                this.addListener(this.m_folderTextbox);
            }
        }

        public Button OkButton
        {
            get { return this.m_okButton; }
            set
            {
                // Its enabled state is only updated on the next filename change, not when it is
                // assigned.
                this.m_okButton = value;
            }
        }

        public Button BrowseButton
        {
            get { return this.m_browseButton; }
            set
            {
                // remove listener from the existing button
                if ( this.m_browseButton != null)
                {
                    this.m_browseButton.Click -= this.handleBrowseClick;
                }

                this.m_browseButton = value;

                if (this.m_browseButton != null)
                {
                    this.m_browseButton.Click += this.handleBrowseClick;
                }
            }
        }

        public ErrorProvider ErrorProvider
        {
            get { return this.m_errorProvider; }
            set { this.m_errorProvider = value; }
        }

        public event EventHandler FilenameChanged;

        /// <summary>
        /// With no folder box, getText returns an empty string and the file box text is returned as
        /// is. Otherwise, folder "C:\data" and file "a.sis" give "C:\data\a.sis".
        /// </summary>
        public string getFileName()
        {
            var foldername = this.getText(this.m_folderTextbox);
            var filename = this.getText(this.m_fileTextbox);

            // A FilenameTextBox's Filename may be null, so it is treated as empty.
            if (filename == null)
            {
                filename = string.Empty;
            }

            if (string.IsNullOrEmpty(foldername))
            {
                return filename;
            }
            else
            {
                try
                {
                    return Path.Combine(foldername, filename);
                }
                catch (Exception)
                {
                    // Path.Combine can throw on characters it rejects; the fallback still joins
                    // the two parts with the platform separator.
                    return foldername + Path.DirectorySeparatorChar + filename;
                }
            }
        }

        public void setFileName(string value)
        {
            var filename = string.Empty;
            var foldername = string.Empty;

            if (value == null)
            {
                value = string.Empty;
            }

            // With a folder box, the path is split across the two boxes; without one, the file box
            // receives the whole path.
            if (this.m_folderTextbox != null)
            {
                try
                {
                    filename = Path.GetFileName(value);
                    // For "C:\" this returns null, which setText turns into an empty folder box.
                    foldername = Path.GetDirectoryName(value);
                }
                catch (Exception)
                {
                    filename = value;
                    foldername = string.Empty;
                }

                // For a plain TextBox, setting Text raises TextChanged, so validation runs after
                // each write; after the first write, the folder box still holds its old value.
                this.setText(this.m_fileTextbox, filename);
                this.setText(this.m_folderTextbox, foldername);
            }
            else
            {
                this.setText(this.m_fileTextbox, value);
            }
        }

        private void handleFilenameChanged(object sender, System.EventArgs e)
        {
            var filename = this.getFileName();
            
            // Validation always runs on the combined path.
            var validationResult = SaveFilenameValidator.Validate(filename);

            if (SaveFilenameValidator.IsError(validationResult))
            {
                // The error is always attached to the file box, even when the folder box caused
                // the change.
                this.SetError(SaveFilenameValidator.GetMessage(validationResult, filename));
                this.SetEnabled(false);
            }
            else
            {
                this.SetError(null);
                this.SetEnabled(true);
            }

            // Subscribers are notified after the error and OK-button state are updated, so they
            // see the new state.
            if (this.FilenameChanged != null)
            {
                this.FilenameChanged(this, System.EventArgs.Empty);
            }
        }

        private void handleBrowseClick(object sender, EventArgs e)
        {
            var filename = this.getFileName();

            // 1.) try to intialize the directory
            try
            {
                // Path methods can throw on malformed input; the empty catch keeps whatever
                // InitialDirectory the dialog already had.
                this.m_saveFileDialog.InitialDirectory = Path.GetDirectoryName(filename);
            }
            catch (Exception)
            {
            }

            // 2.) try to initialize the filename
            try
            {
                this.m_saveFileDialog.FileName = Path.GetFileName(filename);
            }
            catch (Exception)
            {
                // If the path cannot be split, the whole string is offered as the file name.
                this.m_saveFileDialog.FileName = filename;
            }

            // 3 .)show the dialog
            var dialogResult = m_saveFileDialog.ShowDialog();

            // 4.) if user chooses Ok ...
            if (dialogResult == DialogResult.OK)
            {
                //... write the path to the target file to the input textfield
                this.setFileName(this.m_saveFileDialog.FileName);
            }
        }

        private void SetError(string error)
        {
            if (this.m_errorProvider != null)
            {
                this.m_errorProvider.SetError(this.FilenameTextBox, error);
            }
        }

        private void SetEnabled(bool enabled)
        {
            if (this.m_okButton != null)
            {
                this.m_okButton.Enabled = enabled;
            }
        }

        private void removeListener(TextBox textbox)
        {
            if ( textbox != null)
            {
                // A FilenameTextBox reports changes through its own FilenameChanged event, which
                // replaces TextChanged for that type; plain boxes use TextChanged.
                var textBox = textbox as BrowserControls.FilenameTextBox;

                if ( textBox != null)
                {
                    textBox.FilenameChanged -= this.handleFilenameChanged;
                }
                else
                {
                    textbox.TextChanged -= this.handleFilenameChanged;
                }
            }
        }

        private void addListener(TextBox textbox)
        {
            if (textbox != null)
            {
                var textBox = textbox as BrowserControls.FilenameTextBox;

                if (textBox != null)
                {
                    textBox.FilenameChanged += this.handleFilenameChanged;
                }
                else
                {
                    textbox.TextChanged += this.handleFilenameChanged;
                }
            }
        }

        private void setText(TextBox textbox, string value)
        {
            if (textbox == null)
            {
                return;
            }

            if (value == null)
            {
                value = string.Empty;
            }

            var textBox = textbox as BrowserControls.FilenameTextBox;

            if (textBox != null)
            {
                // FilenameTextBox exposes its value through Filename, so reads and writes here, in
                // getText, addListener and removeListener all branch on the same type test.
                textBox.Filename = value;
            }
            else
            {
                textbox.Text = value;
            }
        }

        private string getText(TextBox textbox)
        {
            if (textbox == null)
            {
                return string.Empty;
            }

            var textBox = textbox as BrowserControls.FilenameTextBox;

            if (textBox != null)
            {
                return textBox.Filename;
            }

            return textbox.Text;
        }
    }
}

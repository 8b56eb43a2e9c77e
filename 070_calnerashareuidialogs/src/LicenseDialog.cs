/*
 * Shows a WinForms window for browsing and saving legal notes. On construction it reads every
 * license file from the extension services and the plugin handler into a drop-down list. Choosing
 * an entry puts its text into a read-only rich text box. Save As writes that box's contents to a
 * file chosen by the user.
 */
using BrowserControls;
using System.Windows.Forms;
using calnera.browser.runtime;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.shareui.dialogs
{
    public class LicenseDialog : Form
    {
        #region Components

        private System.ComponentModel.IContainer components;
        private BrowserControls.SafeComboBox m_licenceComboBox;
        private System.Windows.Forms.Button m_saveAsButton;
        private System.Windows.Forms.Button m_closeButton;
        private System.Windows.Forms.RichTextBox m_text;

        #endregion

        #region Construction

        public LicenseDialog()
        {
            InitializeComponent();

            var name = Browser.Product.GetApplicationName();
            Text = "Legal Notes - " + name;
            Icon = Browser.Product.GetApplicationIcon();

            // Must run after InitializeComponent, because it fills the combo box that call
            // creates.
            LoadLicenseFiles();
        }

        private void LoadLicenseFiles()
        {
            // Unlike the lazy items in AboutDialogModel, each file is read immediately. A file
            // that cannot be read is left out of the list entirely.
            var files = ExtensionHelper.HostExtensionProvider.GetServices<ILicenseFileProvider>()
                .SelectMany(provider => provider.GetLicenseFiles())
                .Concat((Browser.PluginHandler as ILicenseFileProvider).GetLicenseFiles());
            foreach(var file in files)
            {
                try
                {
                    var name = file.Name;
                    var licenseContent = System.IO.File.ReadAllText(file.Url);
                    m_licenceComboBox.Items.Add(new LicenseEntry(name, licenseContent));
                }
                catch (Exception)
                {
                }
            }
            if (m_licenceComboBox.Items.Count > 0)
                m_licenceComboBox.SelectedIndex = 0;
        }

        #endregion

        #region LicenseDialog Functions

        private void saveAsButton_Click(object sender, EventArgs e)
        {
            // Falls back to the application name when nothing is selected, e.g. "<application
            // name> LegalNotes.rtf".
            var defaultName = Browser.Product.GetApplicationName();
            if (m_licenceComboBox.SelectedItem is LicenseEntry existingLicense) 
                defaultName = existingLicense.Name;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = defaultName + " LegalNotes.rtf";
            saveFileDialog.Filter = "RTF Files|*.rtf|All files|*.*";
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.DefaultExt = "rtf";
            saveFileDialog.Title = "Save Legal Notes";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // RichTextBox.SaveFile with only a path writes RTF, so the plain text set from the
                // file is saved wrapped as RTF.
                m_text.SaveFile(saveFileDialog.FileName);
            }
        }

        private void licenceJumpComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_licenceComboBox.SelectedItem is LicenseEntry selectedLicense)
                m_text.Text = selectedLicense.Content ?? string.Empty;
        }


        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo box displays the result of ToString, so the entry's Name is the visible label.
        /// </summary>
        private class LicenseEntry
        {
            public LicenseEntry(string name, string content) {
                Name = name;
                Content = content;
            }
            public string Name { get; set; }
            public string Content { get; set; }

            public override string ToString() => Name;
        }

        private void InitializeComponent()
        {
            this.m_licenceComboBox = new BrowserControls.SafeComboBox();
            this.m_saveAsButton = new System.Windows.Forms.Button();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_text = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_licenceComboBox
            // 
            this.m_licenceComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_licenceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_licenceComboBox.FormattingEnabled = true;
            this.m_licenceComboBox.Location = new System.Drawing.Point(13, 13);
            this.m_licenceComboBox.Name = "m_licenceComboBox";
            this.m_licenceComboBox.Size = new System.Drawing.Size(468, 21);
            this.m_licenceComboBox.TabIndex = 7;
            this.m_licenceComboBox.SelectedIndexChanged += new System.EventHandler(this.licenceJumpComboBox_SelectedIndexChanged);
            // 
            // m_saveAsButton
            // 
            this.m_saveAsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_saveAsButton.Location = new System.Drawing.Point(505, 302);
            this.m_saveAsButton.Name = "m_saveAsButton";
            this.m_saveAsButton.Size = new System.Drawing.Size(75, 23);
            this.m_saveAsButton.TabIndex = 6;
            this.m_saveAsButton.Text = "Save As...";
            this.m_saveAsButton.UseVisualStyleBackColor = true;
            this.m_saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
            // 
            // m_closeButton
            // 
            this.m_closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_closeButton.Location = new System.Drawing.Point(505, 331);
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.Size = new System.Drawing.Size(75, 23);
            this.m_closeButton.TabIndex = 5;
            this.m_closeButton.Text = "Close";
            this.m_closeButton.UseVisualStyleBackColor = true;
            // 
            // m_text
            // 
            this.m_text.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_text.Location = new System.Drawing.Point(13, 40);
            this.m_text.Name = "m_text";
            this.m_text.ReadOnly = true;
            this.m_text.Size = new System.Drawing.Size(468, 314);
            this.m_text.TabIndex = 4;
            this.m_text.Text = "";
            // 
            // LicenseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_closeButton;
            this.ClientSize = new System.Drawing.Size(592, 366);
            this.Controls.Add(this.m_licenceComboBox);
            this.Controls.Add(this.m_saveAsButton);
            this.Controls.Add(this.m_closeButton);
            this.Controls.Add(this.m_text);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 200);
            this.Name = "LicenseDialog";
            this.Text = "Legal Notes";
            this.ResumeLayout(false);

        }

        #endregion
    }
}

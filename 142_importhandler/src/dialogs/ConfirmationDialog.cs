/*
 * Shows a fixed-size dialog where the user picks an import destination for a set of files. It
 * hosts an ImportTargetControl in the content panel and adds file-information and custom-import
 * entries to the control's more-options menu. The caller assigns ImportProblem, which passes the
 * problem to the editor and resets its scenario to SimpleImportScenarios.Default, then shows the
 * dialog. OK runs an overwrite prompt and closes with DialogResult.OK. The custom-import entry
 * also closes with OK but first switches the scenario to InteractiveImportScenarios.Custom, so the
 * scenario tells the two apart; Cancel closes with DialogResult.Cancel.
 */
using calnera.browser.importexport;
using BrowserControls;
using importexportcore;
using importexportcore.util;
using importhandler.controls;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace importhandler.dialogs
{
  /// <summary>
  /// Summary description for ConfirmationDialog.
  /// </summary>
  class ConfirmationDialog : Form
  {
    /// <summary>
    /// Editor built in the constructor and docked into m_contentPanel; the ImportProblem and
    /// UseGZIP properties forward to it.
    /// </summary>
    private ImportTargetControl m_importTargetEditor;
    private ImportProblem m_importProblem;

    #region Construction and destruction

    public ConfirmationDialog()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Create the import target editor and add it to the layout control.
      m_importTargetEditor = new ImportTargetControl();
      m_importTargetEditor.Dock = DockStyle.Fill;
      m_importTargetEditor.OkButton = m_okButton;
      m_contentPanel.Controls.Add(m_importTargetEditor);

      // Add a "More..."link for access to the more options for the edit control.
      ContextMenuLabel moreOptionsLabel = new ContextMenuLabel("more options");
      moreOptionsLabel.Anchor = AnchorStyles.Left;
      // The label opens the editor's own context menu, so the separator and entries added below
      // appear after the editor's options.
      moreOptionsLabel.ContextMenuStrip = m_importTargetEditor.MoreOptionsContextMenu;
      buttonPanel.Controls.Add(moreOptionsLabel);

      // Add the additional options in the context menu.
      m_importTargetEditor.MoreOptionsContextMenu.Items.Add(new ToolStripSeparator());

      EventHandler handler = new EventHandler(HandleFileInfoClick);
      m_importTargetEditor.MoreOptionsContextMenu.Items.Add("show file information...", null, handler);

      EventHandler customimport_handler = new EventHandler(HandleCustomImportClick);
      m_importTargetEditor.MoreOptionsContextMenu.Items.Add("perform custom import...", null, customimport_handler);

      // Set the save option.
			if (Preferences.UseSaveJPEGCompressedSISFile)
      {
        // Done here and again in the UseGZIP setter, so the checkbox stays hidden whenever this
        // preference is set.
        m_importTargetEditor.HideGZIPCheckbox();
      }
    }

    /// <summary>
    /// Must be given a non-null problem, because the setter dereferences the value to reset its
    /// scenario to Default. That reset also undoes an earlier Custom choice if the dialog is
    /// reused.
    /// </summary>
    public ImportProblem ImportProblem
    {
      get { return m_importProblem; }
      set 
      { 
        m_importProblem = value; 
        m_importTargetEditor.ImportProblem = value;
        m_importProblem.ImportScenario = SimpleImportScenarios.Default;
      }
    }

    /// <summary>
    /// Reads and writes the editor's checkbox state; the value is stored even when the preference
    /// has hidden the checkbox.
    /// </summary>
    public bool UseGZIP
    {
      get { return m_importTargetEditor.UseGZIP; }
      set
      {
        // Set the save option.
				if (Preferences.UseSaveJPEGCompressedSISFile)
        {
          m_importTargetEditor.HideGZIPCheckbox();
        }
        m_importTargetEditor.UseGZIP = value;
      }
    }
    #endregion

    #region Overridden protected methods

    /// <summary>
    /// Handles help requests for this form.
    /// </summary>
    /// <param name="hevent"></param>
    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
      // Marking the event handled keeps the help request from being passed on to parent controls.
      ContextHelpProvider.ShowHelp(3300);
      hevent.Handled = true;
    }
    #endregion

    #region Private Methods

    private void HandleFileInfoClick(object sender, EventArgs e)
    {
      // Nothing to show until ImportProblem has been set.
      if (ImportProblem == null)
        return;

      // Removal is disabled here; the list handed over is the problem's own ImportInfoList.
      DetailedFileInformations infoDlg = new DetailedFileInformations(ImportProblem.ImportInfoList)
      {
        CanRemoveItems = false,
        StartPosition = FormStartPosition.CenterParent,
      };

      infoDlg.ShowDialog(this);
    }

    private void HandleCustomImportClick(object sender, EventArgs e)
    {
      // The scenario is switched before closing, so the OK result carries Custom rather than
      // Default.
      m_importProblem.ImportScenario = InteractiveImportScenarios.Custom;
      DialogResult = DialogResult.OK;
      this.Close();
    }

    /// <summary>
    /// When the overwrite prompt returns false, the dialog stays open with no result set, so the
    /// user can choose again or cancel.
    /// </summary>
    private void HandleImportClicked(object sender, EventArgs e)
    {
      // Allow overwriting protected files
      if (!OverwritePrompt.Prompt(this, m_importProblem))
        return;

      DialogResult = DialogResult.OK;
      this.Close();
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

	#region Windows Form Designer generated code

    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// Do not change the method contents inside the source code editor. The Forms designer might
    /// not be able to load this method if it was changed manually.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_okButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.buttonPanel = new BrowserControls.DialogButtonPanel();
      this.m_contentPanel = new System.Windows.Forms.Panel();
      this.infoPanel1 = new BrowserControls.InfoPanel();
      this.buttonPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_okButton
      // 
      this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.m_okButton.Location = new System.Drawing.Point(323, 10);
      this.m_okButton.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
      this.m_okButton.Name = "m_okButton";
      this.m_okButton.Size = new System.Drawing.Size(75, 23);
      this.m_okButton.TabIndex = 0;
      this.m_okButton.Text = "OK";
      this.m_okButton.UseVisualStyleBackColor = true;
      this.m_okButton.Click += new System.EventHandler(this.HandleImportClicked);
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(406, 10);
      this.cancelButton.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(75, 23);
      this.cancelButton.TabIndex = 1;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.UseVisualStyleBackColor = true;
      // 
      // buttonPanel
      // 
      this.buttonPanel.Controls.Add(this.cancelButton);
      this.buttonPanel.Controls.Add(this.m_okButton);
      this.buttonPanel.Location = new System.Drawing.Point(0, 248);
      this.buttonPanel.Margin = new System.Windows.Forms.Padding(0);
      this.buttonPanel.Name = "buttonPanel";
      this.buttonPanel.Size = new System.Drawing.Size(504, 43);
      this.buttonPanel.TabIndex = 0;
      // 
      // m_contentPanel
      // 
      this.m_contentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_contentPanel.Location = new System.Drawing.Point(24, 82);
      this.m_contentPanel.Margin = new System.Windows.Forms.Padding(15);
      this.m_contentPanel.Name = "m_contentPanel";
      this.m_contentPanel.Size = new System.Drawing.Size(456, 151);
      this.m_contentPanel.TabIndex = 4;
      // 
      // infoPanel1
      // 
      this.infoPanel1.BackColor = System.Drawing.SystemColors.Window;
      this.infoPanel1.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
      this.infoPanel1.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
      this.infoPanel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.infoPanel1.HeaderText = "Select import destination";
      this.infoPanel1.Location = new System.Drawing.Point(0, 0);
      this.infoPanel1.Margin = new System.Windows.Forms.Padding(0);
      this.infoPanel1.MessageStyle = BrowserControls.InfoPanelMessageStyle.Standard;
      this.infoPanel1.MessageText = "The selected file(s) must be converted to the calnera SIS format.";
      this.infoPanel1.Name = "infoPanel1";
      this.infoPanel1.Size = new System.Drawing.Size(504, 67);
      this.infoPanel1.TabIndex = 2;
      this.infoPanel1.Text = "infoPanel1";
      // 
      // ConfirmationDialog
      // 
      this.AcceptButton = this.m_okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(504, 291);
      this.Controls.Add(this.m_contentPanel);
      this.Controls.Add(this.infoPanel1);
      this.Controls.Add(this.buttonPanel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ConfirmationDialog";
      this.ShowInTaskbar = false;
      this.Text = "Import files";
      this.buttonPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private BrowserControls.DialogButtonPanel buttonPanel;
    private System.Windows.Forms.Button cancelButton;
    /// <summary>
    /// Also handed to the editor as OkButton and set as AcceptButton, so pressing Enter goes
    /// through the same overwrite check as a click.
    /// </summary>
    private System.Windows.Forms.Button m_okButton;
    private System.Windows.Forms.Panel m_contentPanel;
    private BrowserControls.InfoPanel infoPanel1;

    #endregion
  }
}

/*
 * Applies browser.patch by extracting it over the startup directory on a background thread and
 * then deleting it. OnShown first waits for the target executable to exit and closes with Canceled
 * if the user gives up. DoWork streams each extracted file name and any error into the text box
 * through ReportProgress. It records the outcome in UpdateResult, which Program reads after the
 * window closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using DrameVo.Installer;

namespace DrameVo
{
  internal class UpdateDialog : Form
  {
    /// <summary>
    /// Stays Canceled unless DoWork runs. DoWork sets Failed on every error path and sets
    /// Successful only after both extraction and deletion succeed.
    /// </summary>
    public UpdateResult UpdateResult = UpdateResult.Canceled;

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      CanClose = false;
      if (!BlockingProcessDialog.WaitForVision4DProcess(this))
      {
        CanClose = true;
        UpdateResult = UpdateResult.Canceled;
        Close();
        return;
      }

      // start working
      worker.RunWorkerAsync();
    }

    private bool CanClose = false;
    /// <summary>
    /// Set by zip_FileFailure and reset before each extraction, so DoWork can fail on a per-file
    /// error even when ExtractZip returns normally.
    /// </summary>
    private bool hasError;

    private IContainer components = null;
    private TextBox textbox;
    private Button okButton;
    private BackgroundWorker worker;

    public UpdateDialog()
    {
      InitializeComponent();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      if (!CanClose)
      {
        e.Cancel = true;
      }
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      Close();
    }

    #region event handlers

    private void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = sender as BackgroundWorker;

      FileInfo patch = new FileInfo(Path.Combine(Application.StartupPath, "browser.patch"));
      if (!patch.Exists)
      {
        worker.ReportProgress(0, "Error: patch file not found.");
        UpdateResult = UpdateResult.Failed;
        return;
      }

      ZipHelper zip = new ZipHelper();
      zip.FileStarted += zip_ProcessFile;
      zip.FileFailure += zip_FileFailure;

      hasError = false;

      try
      {
        // extract zip file over installation directory
        zip.ExtractZip(patch.FullName, Application.StartupPath, null);
      }
      catch (Exception ex)
      {
        worker.ReportProgress(0, "Error: " + ex.Message);
        UpdateResult = UpdateResult.Failed;
        return;
      }

      // After a per-file failure the patch file stays in place; it is deleted only after a clean
      // extraction.
      if (hasError)
      {
        UpdateResult = UpdateResult.Failed;
        return;
      }

      // remove patch file
      try
      {
        worker.ReportProgress(0, "Deleting patch file...");
        patch.Delete();
      }
      catch (Exception error)
      {
        worker.ReportProgress(0, "Error: " + error.Message);
        UpdateResult = UpdateResult.Failed;
        return;
      }

      UpdateResult = UpdateResult.Successful;
      worker.ReportProgress(0, "Finished: browser application patched successfully.");
    }

    private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // update completed, enable OK button
      this.DialogResult = DialogResult.OK;
      // Program reads UpdateResult rather than the dialog result, so the OK result above does not
      // mean success; CanClose now lets the window close.
      CanClose = true;
      okButton.Enabled = true;
    }

    private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      string text = e.UserState as string;

      if (textbox.TextLength == 0)
      {
        textbox.AppendText(text);
      }
      else
      {
        textbox.AppendText(Environment.NewLine + text);
      }
    }

    /// <summary>
    /// ReportProgress hands the text to worker_ProgressChanged, which appends it to the text box.
    /// </summary>
    private void zip_ProcessFile(object sender, ZipEventArgs e)
    {
      worker.ReportProgress(0, "Extracting file: " + e.Name + "...");
    }

    private void zip_FileFailure(object sender, ZipEventArgs e)
    {
      worker.ReportProgress(0, Environment.NewLine + "Error processing file: " + e.Name + Environment.NewLine + e.Exception.Message);
      e.ContinueRunning = false;

      hasError = true;
    }

    #endregion event handlers

    #region designer

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.textbox = new TextBox();
      this.okButton = new Button();
      this.worker = new BackgroundWorker();
      this.SuspendLayout();
      //
      // textbox
      //
      this.textbox.BackColor = SystemColors.Window;
      this.textbox.Location = new Point(12, 12);
      this.textbox.Multiline = true;
      this.textbox.Name = "textbox";
      this.textbox.ReadOnly = true;
      this.textbox.ScrollBars = ScrollBars.Both;
      this.textbox.Size = new Size(488, 173);
      this.textbox.TabIndex = 0;
      this.textbox.WordWrap = false;
      //
      // okButton
      //
      this.okButton.Enabled = false;
      this.okButton.Location = new Point(425, 191);
      this.okButton.Name = "okButton";
      this.okButton.Size = new Size(75, 23);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "OK";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new EventHandler(this.okButton_Click);
      //
      // worker
      //
      this.worker.WorkerReportsProgress = true;
      this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
      this.worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
      this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
      //
      // UpdateDialog
      //
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(512, 226);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.textbox);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.Name = "UpdateDialog";
      this.Text = "drameVo";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion designer
  }
}

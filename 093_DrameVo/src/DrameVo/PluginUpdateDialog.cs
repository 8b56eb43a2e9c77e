/*
 * Runs the plugin installer on a background thread and shows its progress lines in a read-only
 * text box. OnShown first waits until the target executable is no longer running and closes at
 * once if the user cancels. Otherwise it starts the worker, whose DoWork drives a PluginInstaller
 * through a BackgroundProgressReporter. CanClose blocks closing until the worker completes and the
 * OK button is enabled.
 */
using DrameVo.Installer;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DrameVo
{
  internal class PluginUpdateDialog : Form
  {
    public InstallPathInfo InstallPathInfo { get; set; }
    /// <summary>
    /// Checked in OnClosing; while false, every close request, including the title bar, is
    /// cancelled.
    /// </summary>
    private bool CanClose = false;

    private IContainer components = null;
    private TextBox textbox;
    private Button okButton;
    private BackgroundWorker worker;

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      CanClose = false;
      if (!BlockingProcessDialog.WaitForVision4DProcess(this))
      {
        // Set before Close, otherwise OnClosing would cancel this close.
        CanClose = true;
        this.Close();
        return;
      }
      worker.RunWorkerAsync();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      if (!CanClose)
      {
        e.Cancel = true;
      }
    }

    public PluginUpdateDialog()
    {
      InitializeComponent();
    }

    #region event handlers

    private void okButton_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = sender as BackgroundWorker;

      // Falls back to a default InstallPathInfo when the caller set none.
      var pluginInstaller = new PluginInstaller(this.InstallPathInfo ?? new InstallPathInfo());

      var progressReporter = new BackgroundProgressReporter(worker);
      progressReporter.Task = "Searching for new plugins...";

      pluginInstaller.Run(progressReporter);

      progressReporter.Task = "Done";
    }

    private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // update completed, enable OK button
      this.DialogResult = DialogResult.OK;
      // CanClose now lets the OK button or title bar close the window.
      CanClose = true;
      okButton.Enabled = true;
    }

    private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      string task = e.UserState as string;
      if (task == null)
        return;

      // A newline goes before every line but the first, so the box never starts with an empty
      // line.
      if (textbox.TextLength == 0)
      {
        textbox.AppendText(task);
      }
      else
      {
        textbox.AppendText(Environment.NewLine + task);
      }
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
      // PluginUpdateDialog
      //
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(512, 226);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.textbox);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.Name = "PluginUpdateDialog";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "drameVo";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion designer
  }
}

/*
 * Holds the object preference category, which stores trace centroid size, and a dialog that runs
 * the performance test. When the dialog is shown it starts the test on a background task, stores
 * the result and the CPU and GPU scores, or the exception, and closes itself on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using TeltaTec.Scripting;

using calnera.eve;
using calnera.eve.PerformanceEvaluation;
using BrowserControls;
using imagecore.license;

namespace calnera.eveviewer.preferences;

internal class ObjectPreferences : Category
{
    public ObjectPreferences() : base("object-settings")
    {
        // Self-assignment writes the current or default value back so the key is stored.
        TraceCentroidSizeUm = TraceCentroidSizeUm;
    }

    public float TraceCentroidSizeUm
    {
        // Default 1 within 0.01 to 100.
        get { return GetFloat(1f, 0.01f, 100f, "TraceCentroidSizeUm"); }
        set { SetFloat(value, 0.01f, 100f, "TraceCentroidSizeUm"); NotifyPropertyChanged("TraceCentroidSizeUm"); }
    }
    
    public static ObjectPreferences Current { get; } = new ObjectPreferences();
}

/// <summary>
/// A form that shows a progress bar while running an asynchronous task.
/// The form will close automatically when the task has completed.
/// </summary>
public class PerformanceDialog : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ProgressBar progressBar1;
    private MainInstruction mainInstruction1;

    public PerformanceTestResult TestResult { get; private set; }
    public int CpuScore { get; private set; }
    public int GpuScore { get; private set; }
    public Exception Exception { get; private set; }

    public PerformanceDialog()
    {
        this.InitializeComponent();
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        // Started from OnShown so the dialog is on screen before the test begins; the test runs
        // off the UI thread.
        var task = new Task(this.RunPerformanceTest);
        task.Start();
    }

    private void RunPerformanceTest()
    {
        var sessionKey = LicenseHelper.CreateSessionKey("evecore");

        try
        {
            // Scores are computed only from a completed result; a thrown exception skips them and
            // is stored instead.
            TestResult = PerformanceEvaluator.RunPerformanceTest(sessionKey);
            (CpuScore, GpuScore) = PerformanceScore.Calculate(TestResult);
        }
        catch (Exception e)
        {
            Exception = e;
        }
        finally
        {
            // Closing through BeginInvoke puts it on the UI thread and happens whether the test
            // succeeded or failed.
            BeginInvoke(new Action(this.Close));
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// A marquee progress bar is used because no progress is reported, and with no control box the
    /// user cannot close the dialog.
    /// </summary>
    private void InitializeComponent()
    {
        this.progressBar1 = new System.Windows.Forms.ProgressBar();
        this.mainInstruction1 = new MainInstruction();
        this.SuspendLayout();
        // 
        // progressBar1
        // 
        this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.progressBar1.Location = new System.Drawing.Point(12, 45);
        this.progressBar1.Name = "progressBar1";
        this.progressBar1.Size = new System.Drawing.Size(364, 15);
        this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
        this.progressBar1.TabIndex = 0;
        // 
        // mainInstruction1
        // 
        this.mainInstruction1.AutoSize = true;
        this.mainInstruction1.Location = new System.Drawing.Point(12, 9);
        this.mainInstruction1.Name = "mainInstruction1";
        this.mainInstruction1.Size = new System.Drawing.Size(261, 21);
        this.mainInstruction1.TabIndex = 1;
        this.mainInstruction1.Text = "Auto-detecting optimal 3D settings...";
        // 
        // PerformanceDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(388, 72);
        this.ControlBox = false;
        this.Controls.Add(this.mainInstruction1);
        this.Controls.Add(this.progressBar1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Name = "PerformanceDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

/*
 * Waits for object loading and surface extraction to finish, polling every 500 ms with a timer
 * started when the form is shown, and closes itself with DialogResult.OK once both are done. The
 * loading job may be null, which counts as finished; its JobFinished event and its
 * CurrentFrameCompleted property both set the loading flag. The extraction side is done when the
 * object handler's strategy reports it is no longer loading. The Cancel and Skip buttons close the
 * form with Cancel or Ignore instead.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using calnera.eveviewer.viewer;

using calnera.ImageAbstraction;

using calnera.eveviewer.geometry.Objects;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.geometry.objects;

using calnera.browser.jobs;

namespace calnera.eveviewer
{
	class SurfaceExtractionWaitDialog : System.Windows.Forms.Form
	{
		#region Private fields
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ProgressBar pbJobProgress;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer m_updateTimer;

        private calnera.eveviewer.geometry.Objects.Jobs.ObjectLoadingJob m_loadingJob;
        private calnera.eveviewer.geometry.objects.ObjectHandler m_objectHandler;

        /// <summary>
        /// Both flags only ever go from false to true, so a finished stage is never checked again.
        /// </summary>
        private bool m_loadingJobDone;
        private bool m_meshingJobDone;
        #endregion

        public SurfaceExtractionWaitDialog(calnera.eveviewer.geometry.objects.ObjectHandler objectHandler, int requiredFrame)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            m_loadingJob = objectHandler.ObjectLoadingJob; // might be null
            m_objectHandler = objectHandler;
        }

        /// <summary>
        /// Event subscription and the timer start are deferred until the form is actually on
        /// screen.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            InitializeUI();
        }

        private void InitializeUI()
        {
            if (m_loadingJob != null)
            {
                m_loadingJob.JobFinished += OnObjectLoadingJob_JobFinished;
            }

            pbJobProgress.Style = ProgressBarStyle.Marquee;

            m_updateTimer.Start();
        }

        /// <summary>
        /// Only records completion; the dialog itself closes on the next timer tick.
        /// </summary>
        private void OnObjectLoadingJob_JobFinished( Job job)
        { 
            m_loadingJobDone = true;
            CheckFinishedState();
        }

        /// <summary>
        /// Loading counts as done when there is no job or its current frame is complete; extraction
        /// counts as done when there is no handler or its strategy is no longer loading.
        /// </summary>
        void CheckFinishedState()
        {
            if (!m_loadingJobDone)
            {
                m_loadingJobDone = ((m_loadingJob == null) || m_loadingJob.CurrentFrameCompleted);
            }

            if (m_meshingJobDone)
            {
                return;
            }

            if (m_objectHandler == null)
            {
                m_meshingJobDone = true;
                return;
            }

            if (!m_objectHandler.Strategy.GetLoadingStatus().IsLoading)
            {
                m_meshingJobDone = true;
            }
        }

        /// <summary>
        /// Each guard returns early so Close runs only on a live, visible form with both stages
        /// finished.
        /// </summary>
        private void CloseDialog()
        {
            if (this.IsDisposed || this.Disposing)
            {
                return;
            }

            if (!this.Visible)
            {
                return;
            }

            if (!m_loadingJobDone || !m_meshingJobDone)
            {
                return;
            }

            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void m_updateTimer_Tick(object sender, EventArgs e)
        {
            CheckFinishedState();

            if (m_loadingJobDone && m_meshingJobDone)
            {
                CloseDialog();
            }
        }

		        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The update timer was created with the components container, so disposing the
			// container also disposes the timer.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.pbJobProgress = new System.Windows.Forms.ProgressBar();
			this.m_updateTimer = new System.Windows.Forms.Timer( this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(244, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Waiting for object loading and surface extraction...";
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(322, 44);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "Cancel";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Ignore;
			this.button2.Location = new System.Drawing.Point(241, 44);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "Skip";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// pbJobProgress
			// 
			this.pbJobProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pbJobProgress.Location = new System.Drawing.Point(12, 45);
			this.pbJobProgress.Name = "pbJobProgress";
			this.pbJobProgress.Size = new System.Drawing.Size(223, 21);
			this.pbJobProgress.TabIndex = 3;
			// 
			// m_updateTimer
			// 
			this.m_updateTimer.Interval = 500;
            this.m_updateTimer.Tick += new System.EventHandler( this.m_updateTimer_Tick);
			// 
			// SurfaceExtractionWaitDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(409, 79);
			this.Controls.Add(this.pbJobProgress);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.Name = "SurfaceExtractionWaitDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SurfaceExtractionWaitDialog";
			this.ResumeLayout(false);
			this.PerformLayout();

        }
		#endregion
	}
}

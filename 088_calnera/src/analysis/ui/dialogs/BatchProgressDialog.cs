/*
 * Runs each batch item through its own analysis job, one after another, then a summary job, and
 * shows the progress in a list view. OnShown fills the list from Settings and calls RunNext. Each
 * finished job's JobFinished event queues RunNext again. That call records the result, then
 * schedules the next job or ends the batch. Warnings and errors from the jobs reach
 * BatchErrorHandler, which collects them into per-item reports for the Show Errors dialog. A
 * one-second timer polls the progress monitor that JobManager hands over through the
 * IJobProgressProvider methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using calnera.analysisui.dialogs;
using calnera.analysisui.jobs;
using calnera.analysis.core;
using static calnera.Browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.dialogs
{
	/// <summary>
	/// Manages the progress dialog for batch analysis.
	/// </summary>
	class BatchProgressDialog : Form, IJobProgressProvider
	{
		#region Runtime data

		/// <summary>
		/// Builds the plain-text report shown in BatchErrorDialog; each entry starts with "Warning:
		/// " or "Error: " and ends with a line break.
		/// </summary>
		class BatchItemReport
		{
			private StringBuilder m_report = new StringBuilder();

			public void AddWarning(string warning)
			{
				m_report.Append("Warning: ");
				m_report.AppendLine(warning);
			}

			/// <summary>
			/// An error entry writes MainInstruction only when it is non-empty, then always
			/// Message. Details and the exception message follow only when present.
			/// </summary>
			public void AddError(ErrorDescription error)
			{
				m_report.Append("Error: ");
				if (!string.IsNullOrEmpty(error.MainInstruction))
					m_report.AppendLine(error.MainInstruction);

				m_report.AppendLine(error.Message);

				if (!string.IsNullOrEmpty(error.Details))
				{
					m_report.Append("Details: ");
					m_report.AppendLine(error.Details);
				}

				if (error.Exception != null)
				{
					m_report.Append("Exception: ");
					m_report.AppendLine(error.Exception.Message);
				}
			}

			public override string ToString()
			{
				return m_report.ToString();
			}
		};

		/// <summary>
		/// Passed to every BatchAnalysisJob, so problems are recorded against the running item
		/// instead of being shown to the user one by one.
		/// </summary>
		private class BatchErrorHandler : IErrorHandler
		{
			private BatchProgressDialog m_parent;

			public BatchErrorHandler(BatchProgressDialog parent)
			{
				m_parent = parent;
			}

			void IErrorHandler.HandleWarning(string warning)
			{
				// m_currentItem is read when the warning arrives, so the warning is filed under
				// the item that is running at that moment.
				BrowserUI.RunAsync<BatchAnalysisItem, string>(m_parent.AddWarning, m_parent.m_currentItem, warning);
			}

			ErrorSolution IErrorHandler.HandleError(ErrorDescription error)
			{
				BrowserUI.RunAsync<BatchAnalysisItem, ErrorDescription>(m_parent.AddError, m_parent.m_currentItem, error);
				// Returns the error's own default solution without asking the user, so the batch
				// carries on unattended.
				return error.DefaultSolution;
			}
		}

		/// <summary>
		/// Set and cleared by BeginProgress/EndProgress and only read by the timer; a null value
		/// means no progress to show.
		/// </summary>
		private IProgressMonitor m_currentMonitor;
		private BatchAnalysisItem m_currentItem;
		private Job m_currentJob;
		private bool m_isCanceled;
		/// <summary>
		/// Starts at -1 so the first RunNext moves it to 0. Values from 0 to Length-1 are analysis
		/// items, Length is the summary job, and anything above Length means finished.
		/// </summary>
		private int m_currentIndex = -1;
		/// <summary>
		/// Holds entries only for items that produced a warning or error; a missing key is what
		/// keeps Show Errors disabled.
		/// </summary>
		private Dictionary<BatchAnalysisItem, BatchItemReport> m_itemReports = new Dictionary<BatchAnalysisItem, BatchItemReport>();
		private BatchErrorHandler m_errorHandler;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the batch analysis settings.
		/// </summary>
		public BatchAnalysisSettings Settings { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="BatchProgressDialog"/> class.
		/// </summary>
		public BatchProgressDialog()
		{
			InitializeComponent();
			m_errorHandler = new BatchErrorHandler(this);
		}

		#endregion

		#region Methods

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			hevent.Handled = true;
			BrowserControls.ContextHelpProvider.ShowHelp(BrowserControls.HelpTopics.BatchProgress);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Settings must be assigned before the dialog is shown; every item listed here gets
			// its own row in the same order, so list indices match Settings.Items indices.
			m_currentIndex = -1;

			ListViewItem[] items = Settings.Items.Select(CreateListViewItem).ToArray();
			m_batchItemList.Items.AddRange(items);

			RunNext();

			// Start timer
			m_timer.Start();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Form.FormClosing" /> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.FormClosingEventArgs" /> that contains the event data.</param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);

			// The user cannot close the dialog until RunNext enables m_close at the end of the
			// batch.
			if ((e.CloseReason == CloseReason.UserClosing) && (!m_close.Enabled))
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Adds a new error to the current batch item, and updates the UI.
		/// </summary>
		/// <param name="item">The item to which the error refers.</param>
		/// <param name="error">The add error.</param>
		private void AddError(BatchAnalysisItem item, ErrorDescription error)
		{
			GetReport(item, true).AddError(error);
			UpdateShowErrorButton();
		}

		/// <summary>
		/// Adds a new warning to the current batch item, and updates the UI.
		/// </summary>
		/// <param name="item">The item to which the error refers.</param>
		/// <param name="warning">The added warning.</param>
		private void AddWarning(BatchAnalysisItem item, string warning)
		{
			GetReport(item, true).AddWarning(warning);

			UpdateShowErrorButton();
		}

		/// <summary>
		/// Retrieves an existing or creates a new report for the given batch item.
		/// </summary>
		/// <param name="item">The batch item what will have a report.</param>
		/// <param name="create">If a new one should be created, if it doesn't exists.</param>
		/// <returns>The error report, or <code>null</code>, if there is no entry and <paramref name="create"/> is <code>false</code>.</returns>
		private BatchItemReport GetReport(BatchAnalysisItem item, bool create)
		{
			BatchItemReport report;
			// TryGetValue leaves report null when the item has no entry; a new report is stored
			// only when create is true.
			m_itemReports.TryGetValue(item, out report);
			if (create && (report == null))
			{
				report = new BatchItemReport();
				m_itemReports[item] = report;
			}

			return report;
		}

		private ListViewItem CreateListViewItem(BatchAnalysisItem batchItem)
		{
			BatchAnalysisListViewItem item = new BatchAnalysisListViewItem(batchItem);
			// Adds the fifth column (index 4), the Progress column, which RunNext later fills with
			// the job result; the item itself supplies indices 0 to 3.
			item.SubItems.Add(string.Empty);
			return item;
		}

		/// <summary>
		/// Updates the state of the show errors button.
		/// </summary>
		private void UpdateShowErrorButton()
		{
			// Show Errors is enabled only for a selected row whose batch item already has a
			// report.
			ListViewItem item = m_batchItemList.FirstSelectedItem;
			BatchAnalysisListViewItem analysisListViewitem = item as BatchAnalysisListViewItem;
			if ((analysisListViewitem != null) && (GetReport(analysisListViewitem.BatchItem, false) != null))
				m_showErrors.Enabled = true;
			else
				m_showErrors.Enabled = false;
		}

		/// <summary>
		/// Runs the next item in the batch list.
		/// </summary>
		private void RunNext()
		{
			if ((m_currentItem != null) && (m_currentIndex >= 0) && (m_currentIndex < m_batchItemList.Items.Count))
			{
				// Writes the finished job's result into its row. The summary job runs with
				// m_currentItem null, so it writes no row.
				m_batchItemList.Items[m_currentIndex].SubItems[4].Text = m_currentJob.Result.ToString();
				if ((m_currentJob != null) && (m_currentJob.Result == JobResult.CanceledByUserRequest))
					m_isCanceled = true;
			}

			m_currentIndex++;

			// With 2 items, indices 0 and 1 run analysis jobs, index 2 runs the summary, and index
			// 3 ends the batch. A cancel ends it at the next call, which also skips the summary.
			if ((m_currentIndex > Settings.Items.Length) || m_isCanceled)
			{
				m_currentItem = null;
				m_currentJob = null;
				m_cancel.Enabled = false;
				m_progress.Visible = false;
				m_close.Enabled = true;
				m_timer.Stop();

				// Stops any AI model containers when the batch ends or is canceled; the call is
				// started but not awaited.
				if (AiModelSupportProvider.AiModelSupport != null)
					AiModelSupportProvider.AiModelSupport.StopAllContainersAsync();

				m_pipelineLabel.Text = string.Empty;

				ClearProgressText();
			}
			else
			{
				if (m_currentIndex < Settings.Items.Length)
				{
					m_currentItem = Settings.Items[m_currentIndex];
					// Copies the dialog-wide setting onto each item just before its job is built.
					m_currentItem.ApplyParametersToPipeline = Settings.ApplyParameter;

					BatchAnalysisJob job = new BatchAnalysisJob()
					{
						Item = m_currentItem,
						PipelineId = Settings.PipelineId?.ToString(CultureInfo.InvariantCulture),
						ErrorHandler = m_errorHandler,
						SaveDocumentAfterSuccessfulRun = true,
					};

					// A pipeline file name takes priority; the XML is used only when no file name
					// is set.
					if (!string.IsNullOrEmpty(Settings.PipelineFilename))
						job.SetPipelineFile(Settings.PipelineFilename);
					else
						job.SetPipelineXML(Settings.PipelineXml);

					m_currentJob = new AnalysisJobWrapper(job);
					ListViewItem listViewItem = m_batchItemList.Items[m_currentIndex];
					// The row's ToString joins document, image set and region, so the label reads
					// like "Batch item 1/2: doc, set, region".
					m_pipelineLabel.Text = $"Batch item {m_currentIndex + 1}/{Settings.Items.Length}: {listViewItem}";
				}
				else
				{
					// The index equals Items.Length here, so the batch ends with one summary job
					// and no current item.
					m_currentItem = null;
					m_currentJob = new BatchAnalysisSummaryJob(Settings);
					m_pipelineLabel.Text = "Creating summary CSV";
				}

				ClearProgressText();

				// The event handler and progress provider are attached before scheduling so that
				// neither the finish nor the first progress report is missed.
				m_currentJob.JobFinished += OnJobFinished;
				JobManager.registerProgressProvider(this, m_currentJob);
				JobManager.schedule(m_currentJob);
			}
		}

		/// <summary>
		/// Handles the JobFinished event of all <see cref="Job"/>s submitted to JobManager.
		/// </summary>
		/// <param name="job">The job that finished which trigger the event.</param>
		private void OnJobFinished(Job job)
		{
			// RunNext is queued through BrowserUI.RunAsync instead of being called from the event,
			// the same way the error handler passes its reports.
			BrowserUI.RunAsync(RunNext);
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			IProgressMonitor monitor = m_currentMonitor;
			if (monitor != null)
			{
				var task = monitor.Task;
				m_task.Text = task;
				// Scales progress to the bar's 0 to 1000 range with rounding. For example, 0.4567
				// becomes 456.7 + 0.5, which truncates to 457. Values above 1 are capped at 1000.
				m_progress.Value = Math.Min(1000, (int)(monitor.Progress * 1000 + 0.5));
			}
			else
				ClearProgressText();
		}

		private void ClearProgressText()
		{
			m_task.Text = string.Empty;
			m_progress.Value = 0;
		}

		#endregion

		#region IJobProgressProvider implementation

		void IJobProgressProvider.BeginProgress(JobProgressMonitor jobProgressMonitor)
		{
			m_currentMonitor = jobProgressMonitor;
		}

		void IJobProgressProvider.EndProgress(JobProgressMonitor jobProgressMonitor)
		{
			m_currentMonitor = null;
		}

		#endregion

		#region Private events

		private void m_cancel_Click(object sender, EventArgs e)
		{
			// Only sets the flag and cancels the running job; the batch actually stops when that
			// job's finish triggers RunNext.
			m_isCanceled = true;
			m_cancel.Enabled = false;

			if (m_currentJob != null)
				JobManager.cancelJob(m_currentJob);
		}

		private void m_batchItemList_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateShowErrorButton();
		}

		private void m_showErrors_Click(object sender, EventArgs e)
		{
			ListViewItem item = m_batchItemList.FirstSelectedItem;
			BatchAnalysisListViewItem analysisListViewitem = item as BatchAnalysisListViewItem;
			if (analysisListViewitem != null)
			{
				// Reports are looked up without creating one, so selecting an item never adds an
				// empty report.
				BatchItemReport report = GetReport(analysisListViewitem.BatchItem, false);
				if (report != null)
				{
					using (BatchErrorDialog dialog = new BatchErrorDialog())
					{
						dialog.Text = analysisListViewitem.ToString();
						dialog.SetErrorReport(report.ToString());
						dialog.ShowDialog(this);
					}
				}
			}
		}

		#endregion

		#region Windows Form Designer

		private System.ComponentModel.IContainer components;
		private BrowserControls.SortableListView m_batchItemList;
		private ColumnHeader progressColumn;
		private ProgressBar m_progress;
		private Label m_task;
		private Button m_cancel;
		private Label m_pipelineLabel;
		private Button m_close;
		private System.Windows.Forms.Timer m_timer;
		private Button m_showErrors;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
			components = new System.ComponentModel.Container();
			m_close = new Button();
			m_cancel = new Button();
			m_progress = new ProgressBar();
			m_task = new Label();
			m_pipelineLabel = new Label();
			m_timer = new System.Windows.Forms.Timer(components);
			m_showErrors = new Button();
			m_batchItemList = new BrowserControls.SortableListView();
			progressColumn = new ColumnHeader();
			BrowserControls.DialogButtonPanel buttonPanel = new BrowserControls.DialogButtonPanel();
			ColumnHeader folderColumn = new ColumnHeader();
			ColumnHeader documentColumn = new ColumnHeader();
			ColumnHeader imageSetColumn = new ColumnHeader();
			ColumnHeader regionColumn = new ColumnHeader();
			buttonPanel.SuspendLayout();
			SuspendLayout();
			// 
			// buttonPanel
			// 
			buttonPanel.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
			buttonPanel.Controls.Add(m_close);
			buttonPanel.Controls.Add(m_cancel);
			buttonPanel.Location = new Point(0, 318);
			buttonPanel.Name = "buttonPanel";
			buttonPanel.Padding = new Padding(11, 10, 11, 10);
			buttonPanel.Size = new Size(634, 43);
			buttonPanel.TabIndex = 8;
			// 
			// m_close
			// 
			m_close.Anchor = AnchorStyles.Right;
			m_close.DialogResult = DialogResult.OK;
			m_close.Enabled = false;
			m_close.Location = new Point(548, 10);
			m_close.Name = "m_close";
			m_close.Size = new Size(75, 23);
			m_close.TabIndex = 1;
			m_close.Text = "Close";
			m_close.UseVisualStyleBackColor = true;
			// 
			// m_cancel
			// 
			m_cancel.Anchor = AnchorStyles.Right;
			m_cancel.Location = new Point(465, 10);
			m_cancel.Margin = new Padding(3, 3, 8, 3);
			m_cancel.Name = "m_cancel";
			m_cancel.Size = new Size(75, 23);
			m_cancel.TabIndex = 0;
			m_cancel.Text = "Cancel";
			m_cancel.UseVisualStyleBackColor = true;
			m_cancel.Click += m_cancel_Click;
			// 
			// folderColumn
			// 
			folderColumn.Text = "Folder";
			folderColumn.Width = 120;
			// 
			// documentColumn
			// 
			documentColumn.Text = "Document";
			documentColumn.Width = 120;
			// 
			// imageSetColumn
			// 
			imageSetColumn.Text = "Image Set";
			imageSetColumn.Width = 120;
			// 
			// regionColumn
			// 
			regionColumn.Text = "Region";
			regionColumn.Width = 120;
			// 
			// m_progress
			// 
			m_progress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_progress.Location = new Point(15, 286);
			m_progress.Maximum = 1000;
			m_progress.Name = "m_progress";
			m_progress.Size = new Size(607, 15);
			m_progress.TabIndex = 6;
			// 
			// m_task
			// 
			m_task.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			m_task.AutoSize = true;
			m_task.Location = new Point(12, 270);
			m_task.Name = "m_task";
			m_task.Size = new Size(31, 13);
			m_task.TabIndex = 7;
			m_task.Text = "Task";
			// 
			// m_pipelineLabel
			// 
			m_pipelineLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			m_pipelineLabel.AutoSize = true;
			m_pipelineLabel.Location = new Point(12, 254);
			m_pipelineLabel.Margin = new Padding(3);
			m_pipelineLabel.Name = "m_pipelineLabel";
			m_pipelineLabel.Size = new Size(209, 13);
			m_pipelineLabel.TabIndex = 9;
			m_pipelineLabel.Text = "Batch item 1/2: Document, Image Set, Region";
			// 
			// m_timer
			// 
			m_timer.Interval = 1000;
			m_timer.Tick += OnTimerTick;
			// 
			// m_showErrors
			// 
			m_showErrors.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_showErrors.Enabled = false;
			m_showErrors.Location = new Point(547, 225);
			m_showErrors.Name = "m_showErrors";
			m_showErrors.Size = new Size(75, 23);
			m_showErrors.TabIndex = 10;
			m_showErrors.Text = "Show Errors";
			m_showErrors.UseVisualStyleBackColor = true;
			m_showErrors.Click += m_showErrors_Click;
			// 
			// m_batchItemList
			// 
			m_batchItemList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_batchItemList.Columns.AddRange(new ColumnHeader[] { folderColumn, documentColumn, imageSetColumn, regionColumn, progressColumn });
			m_batchItemList.FullRowSelect = true;
			m_batchItemList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			m_batchItemList.Location = new Point(12, 12);
			m_batchItemList.Name = "m_batchItemList";
			m_batchItemList.ShowItemToolTips = true;
			m_batchItemList.Size = new Size(610, 207);
			m_batchItemList.TabIndex = 5;
			m_batchItemList.UseCompatibleStateImageBehavior = false;
			m_batchItemList.UseDefaultSorting = false;
			m_batchItemList.View = View.Details;
			m_batchItemList.SelectedIndexChanged += m_batchItemList_SelectedIndexChanged;
			// 
			// progressColumn
			// 
			progressColumn.Text = "Progress";
			progressColumn.Width = 120;
			// 
			// BatchProgressDialog
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(634, 361);
			Controls.Add(m_showErrors);
			Controls.Add(m_pipelineLabel);
			Controls.Add(m_task);
			Controls.Add(m_progress);
			Controls.Add(buttonPanel);
			Controls.Add(m_batchItemList);
			MinimizeBox = false;
			Name = "BatchProgressDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Batch Analysis";
			buttonPanel.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

	}

}
